using System;
using TALLENEX.Wiz.Common;
using CRAWizConnector;

namespace TALLENEX.Wiz.APORUpdater
{
    /// <summary>
    /// This class will hold the setting values based on the CRA environment.
    /// </summary>
    internal class CRASettings : BaseSettings
    {
        /// <summary>
        /// Constructor to create the instance of the CRA Settings class.
        /// </summary>
        /// <param name="args">Command Line arguments to the updater.</param>
        public CRASettings(CommandLineArgs args)
        {
            try
            {
                // SERVER is the only argument used here. The credentials come from CRAConnection
                // for that server, and both database names are fixed.
                _ServerAlias = args[APORConstants.WIZ_COMMANDARGS_SERVER_NAME];

                TALLENEX.Wiz.Common.CRAConnection objCRAConnection = new CRAConnection(_ServerAlias);
				_AuthenticationMode = SQLAuthenticationModes.SQL_SERVER;
                _UserName = objCRAConnection.GetWizUserName();
                _UserPassword = objCRAConnection.GetWizPassword();

                _DatabaseName = "General";
                _ProcDatabaseName = "Procedures";
            }
            catch (Exception exc)
            {
                // Rethrowing the caught variable this way restarts the stack trace at this line.
                throw exc;
            }
        }
    }
}
