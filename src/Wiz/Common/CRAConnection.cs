/*
 * Builds and checks the SQL Server connection to the objectstore catalog, then hands out further
 * connection strings built from it. Construction takes a server alias from the registry or from
 * the caller. It then finds an ini file next to the assembly or under a fixed install folder, and
 * reads from it the folder of an encrypted password file. It decrypts that password, then opens
 * and closes one connection as a check. The resulting base connection string is passed to a
 * connector object to fetch a user name and password, which are cached and combined with the alias
 * by DBUtility into the main connection strings.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using TALLENEX.Wiz.Encryption;


namespace TALLENEX.Wiz.Common
{
    public class CRAConnection
    {
        /// <summary>
        /// Login to the objectstore catalog. It stays null when an ini file is found but its
        /// WizConfig.txt is not, and the open at the end of Init then throws.
        /// </summary>
        private string _baseConnectionString;
        CRAWizConnector.Configuration crawizconnector;
        string _dbServerAlias = null;
        /// <summary>
        /// Filled on first use by GetWizPassword; a null or empty value means it is fetched again.
        /// </summary>
        string _wizPassword = null;
        string _wizUserName = null;

        string _executableFilePath = null;
        string _defaultInstallPath = null;

        string _craPassword = null;
        string _craEncryptedPwdFilePath = null;

        /// <summary>
        /// Win32 call that copies the value of a key=value entry under a [section] of an ini file
        /// into retVal, up to size characters.
        /// </summary>
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section, string key, string
        def, System.Text.StringBuilder retVal, int size, string filePath);

        #region --class constructors--
        public CRAConnection()
        {
            Init(GetDBServerAliasFromRegistry());
        }
        public CRAConnection(string serverAlias)
        {
            Init(serverAlias);
        }

        /// <summary>
        /// If the open below throws, the constructor fails before crawizconnector and
        /// _dbServerAlias are set.
        /// </summary>
        private void Init(string serverAlias)
        {
            _defaultInstallPath = @"C:\Program Files (x86)\Wolters Dalnovik Financial Services\CRA Wiz and Fair Lending Wiz";
            // Location is the full path of the assembly file. The Replace calls cut it back to a
            // folder, so <install>\Bin\TALLENEX.Wiz.Common.DAL.dll yields <install>. Both calls
            // are case-sensitive, and every \Bin in the path is removed.
            _executableFilePath = Assembly.GetExecutingAssembly().Location;
            if (_executableFilePath.Contains(@"\TALLENEX.Wiz.Common.DAL.dll"))
            {
                _executableFilePath = _executableFilePath.Replace(@"\TALLENEX.Wiz.Common.DAL.dll", "");
            }
            if (_executableFilePath.Contains(@"\Bin"))
            {
                _executableFilePath = _executableFilePath.Replace(@"\Bin", "");
            }
            // The ini next to the assembly wins over the one in the fixed install folder. Both
            // branches set CRAEncryption.UseAES before decrypting, and that static switch then
            // holds for every later call in the process.
            if (System.IO.File.Exists(_executableFilePath + @"\CRAWiz.ini"))
            {
                TALLENEX.Wiz.Encryption.CRAEncryption.UseAES = true;
                // A missing key returns an empty string, so the file looked up below becomes
                // \WizConfig.txt at the root of the current drive.
                _craEncryptedPwdFilePath = ReadIniFile(_executableFilePath + @"\CRAWiz.ini", "Wiz", "WizConfigFilePath");
                if (System.IO.File.Exists(_craEncryptedPwdFilePath + @"\WizConfig.txt"))
                {
                    _craPassword = TALLENEX.Wiz.Encryption.CRAEncryption.Decrypt(System.IO.File.ReadAllText(_craEncryptedPwdFilePath + @"\WizConfig.txt"));
                    _baseConnectionString = "Data Source=" + serverAlias + ";Initial Catalog=objectstore;User ID=crawiz;Password=" + _craPassword;
                }
            }
            else if (System.IO.File.Exists(_defaultInstallPath + @"\CRAWiz.ini"))
            {
                TALLENEX.Wiz.Encryption.CRAEncryption.UseAES = true;
                _craEncryptedPwdFilePath = ReadIniFile(_defaultInstallPath + @"\CRAWiz.ini", "Wiz", "WizConfigFilePath");
                if (System.IO.File.Exists(_craEncryptedPwdFilePath + @"\WizConfig.txt"))
                {
                    _craPassword = TALLENEX.Wiz.Encryption.CRAEncryption.Decrypt(System.IO.File.ReadAllText(_craEncryptedPwdFilePath + @"\WizConfig.txt"));
                    _baseConnectionString = "Data Source=" + serverAlias + ";Initial Catalog=objectstore;User ID=crawiz;Password=" + _craPassword;
                }
            }
            else
            {
                // With no ini in either place, the fixed password text is used and UseAES is left
                // as it was.
                _baseConnectionString = "Data Source=" + serverAlias + ";Initial Catalog=objectstore;User ID=crawiz;Password=PASSWORD_PLACEHOLDER";
            }

            // Opening once checks that the server and login work before anything else uses this
            // object; a failure throws out of the constructor.
            SqlConnection conn = new SqlConnection(_baseConnectionString);
            conn.Open();
            conn.Close();

            crawizconnector = new CRAWizConnector.Configuration();
            _dbServerAlias = serverAlias;
        }

        #endregion

        /// <summary>
        /// Looks up the Server value in order under the machine key, the machine key's Wow6432Node,
        /// then the current user's key, moving on when a value is empty or missing.
        /// Registry.GetValue returns null for an absent key and the given default for an absent
        /// value, so the last step yields (local) either way.
        /// </summary>
        public string GetDBServerAliasFromRegistry()
        {  
            object server = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\CalmeTix Services, Inc.\CRA Wiz", "Server", @"");
            if (server == null || server.ToString() == "") 
            {
                server = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Wow6432Node\CalmeTix Services, Inc.\CRA Wiz", "Server", @"");
            
                if (server == null || server.ToString() == "")
                {                
                    server = Registry.GetValue(@"HKEY_CURRENT_USER\CalmeTix Services, Inc.\CRA Wiz", "Server", "(local)");
                    if (server == null)
                        server = "(local)";
                }
            }            
            return server.ToString();
        }

        #region -- Properties --
        public string DBServerAlias
        {
            get { return _dbServerAlias; }
        }

        public string BaseConnectionString
        {
            get { return _baseConnectionString; }
        }
        #endregion
        #region -- Public Methods --
        public string GetMainConnectionString()
        {
            // User name and password are fetched through the connector on the first call and
            // cached.
            return DAL.DBUtility.GetConnectionString(_dbServerAlias, GetWizUserName(), GetWizPassword());
        }
        public string GetMainConnectionString(int censusYear, int activityYear)
        {
            return DAL.DBUtility.GetConnectionString(_dbServerAlias, GetWizUserName(), GetWizPassword(),censusYear, activityYear);
        }
        public string GetMainConnectionString(string dbName)
        {
            // Appends a Database keyword to what DBUtility returned; for example, dbName Sales
            // adds ;Database=Sales.
            return GetMainConnectionString() + ";Database=" + dbName;
        }
        public string GetMainConnectionString(string dbName, int censusYear, int activityYear)
        {
            return GetMainConnectionString(censusYear, activityYear) + ";Database=" + dbName;
        }
        public string GetWizPassword()
        {
            // Because the check is IsNullOrEmpty, an empty or non-string answer from the connector
            // is fetched again on every call.
            if (string.IsNullOrEmpty(_wizPassword))
            {
                _wizPassword = (crawizconnector.GetWizPassword(_baseConnectionString) as string);
            }
            return _wizPassword;
        }
        public string GetWizUserName()
        {
            if (string.IsNullOrEmpty(_wizUserName))
            {
                _wizUserName = (crawizconnector.GetWizUserName(_baseConnectionString) as string);
            }
            return _wizUserName;
        }
        #endregion

        /// <summary>
        /// Returns at most 254 characters, since the 255-character buffer includes the terminator.
        /// A missing file, section or key gives the empty default.
        /// </summary>
        private static string ReadIniFile(string fileName, string Section, string Key)
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", s, 255, fileName);
            return s.ToString();
        }
    }
}
