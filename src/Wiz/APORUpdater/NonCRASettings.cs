/*
 * Builds settings from explicit command-line values: server, database and procedure database
 * names, then either Windows authentication with empty credentials or SQL Server authentication
 * with a user and password. If ENCRYPTED is set, the password is decrypted with a
 * CRAEncryptionHelper that is initialised, used once and released.
 */
using System;
using TALLENEX.Wiz.Common;
using CRAWizConnector;

namespace TALLENEX.Wiz.APORUpdater
{
    /// <summary>
    /// Settings for the non CRA profiles.
    /// </summary>
    internal class NonCRASettings : BaseSettings
    {
        /// <summary>
        /// Constructor to create the instance of the settings class
        /// </summary>
        /// <param name="args">Command Line Arguments to the updater</param>
        public NonCRASettings(CommandLineArgs args)
        {
            _ServerAlias = args[APORConstants.WIZ_COMMANDARGS_SERVER_NAME];
            _DatabaseName = args[APORConstants.WIZ_COMMANDARGS_DATABASE_NAME];
            _ProcDatabaseName = args[APORConstants.WIZ_COMMANDARGS_PROC_DATABASE];

			if (args.GetBooleanValue(APORConstants.WIZ_COMMANDARGS_WIN_AUTH, false))
			{
				_AuthenticationMode = SQLAuthenticationModes.WINDOWS;
                _UserName = "";
                _UserPassword = "";
			}
			else
			{
				_AuthenticationMode = SQLAuthenticationModes.SQL_SERVER;
				_UserName = args[APORConstants.WIZ_COMMANDARGS_USER_NAME];
                if (args.GetBooleanValue(APORConstants.WIZ_COMMANDARGS_PWD_ENCRYPTED, false))
				{
					CRAEncryptionHelper oEncHelper = new CRAEncryptionHelper();
				try
				{
						oEncHelper.Init();
					string strPwd = string.Empty;
						string strEncryptedPwd = args[APORConstants.WIZ_COMMANDARGS_USER_PWD];
					// The empty password keeps the helper's default key, so the argument must have
					// been encrypted and encoded under that same key.
					_UserPassword = oEncHelper.DecryptString(ref strEncryptedPwd, ref strPwd);
				}
				catch (Exception exc)
				{
					throw exc;
				}
				finally
				{
						// Runs even if Init fails partway, freeing whichever handles were
						// acquired.
						oEncHelper.Release();
						oEncHelper = null;
					}
				}
				else
				{
					_UserPassword = args[APORConstants.WIZ_COMMANDARGS_USER_PWD];
				}
			}

        }
    }
}
