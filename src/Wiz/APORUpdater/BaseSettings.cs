using System;
using TALLENEX.Wiz.Common;
using TALLENEX.Wiz.APORUpdater;

namespace TALLENEX.Wiz.APORUpdater
{
    /// <summary>
    /// This is the base setting class and every other setting class for different profiles will implement this class
    /// </summary>
    public class BaseSettings
    {
        protected string _ServerAlias = "";
        protected string _UserName = "";        
        protected string _UserPassword = "";        
        protected string _DatabaseName = "";
        protected string _ProcDatabaseName = "";
		protected SQLAuthenticationModes _AuthenticationMode = SQLAuthenticationModes.SQL_SERVER;
        /// <summary>
        /// Function to return the connection string that should be used for data objects.
        /// </summary>
        /// <returns>Connection string for the data objects</returns>
        public String GetConnectionString()
        {
			// Only the SQL_SERVER mode puts the user name and password into the string.
			if (_AuthenticationMode == SQLAuthenticationModes.SQL_SERVER)
			{
				// Values are inserted exactly as given, so a value that contains ';' changes how
				// the string is parsed.
				return "Data Source=" + _ServerAlias + ";Initial Catalog=" + _DatabaseName + ";User ID=" + _UserName + ";Password=" + _UserPassword;
			}
			else
			{
				// Windows mode ignores _UserName and _UserPassword.
				return "Data Source=" + _ServerAlias + ";Initial Catalog=" + _DatabaseName + ";integrated security=SSPI;persist security info=False;Trusted_Connection=Yes;";
            }
        }

        /// <summary>
        /// Proc Database name for the current profile
        /// </summary>
        public String ProcDatabaseName
        {
            get { return _ProcDatabaseName; }
        }

        /// <summary>
        /// APOR Table Database name for current profile.
        /// </summary>
        public String APORTableDatabaseName
        {
            // This is the same catalog that GetConnectionString opens.
            get { return _DatabaseName; }
        }
    }
}
