using System;
using System.Windows.Forms;
using TALLENEX.Wiz.Common;
using TALLENEX.Wiz.APORUpdater;

namespace TALLENEX.Wiz.APORUpdater
{
    /// <summary>
    /// Factory class to return a settings class
    /// </summary>
    public class SettingsFactory
    {
        /// <summary>
        /// This function will return the settings oject based on the CommandLine Arguements.
        /// </summary>
        /// <param name="oArgs">Command Line Args</param>
        /// <returns>Settings Object based on CommandLine Args</returns>
        public static BaseSettings GetSettings(CommandLineArgs oArgs)
        {
            // IsForCRA requires DATABASE to be empty, while IsForNonCRA requires it to be set, so
            // at most one of the two checks can pass.
            if(IsForCRA(oArgs))
            {
                return new CRASettings(oArgs);
            }
            else if(IsForNonCRA(oArgs))
            {
                return new NonCRASettings(oArgs);
            }
            else
            {
                // In silent mode there is no form to ask for missing values, so the call fails
                // straight away.
                if(oArgs.GetBooleanValue(APORConstants.WIZ_COMMANDARGS_SILENT_MODE, false))
                {
					throw new Exception("Sufficient Parameters not provided to generate the connection string. Please check...");
                }
                else
                {
                    // The same checks are run again on oArgs once the form closes, and the call
                    // throws if neither one passes.
                    ShowSettingsInput(oArgs);
                    if(IsForCRA(oArgs))
                    {
                        return new CRASettings(oArgs);
                    }
                    else if(IsForNonCRA(oArgs))
                    {
                        return new NonCRASettings(oArgs);
                    }
                    else
                    {
						throw new Exception("Connection string cannot be generated with the provided parameters. Please check...");
					}
                }
            }
        }

        /// <summary>
        /// This function displays settings input form to get the valuse of the command params.
        /// </summary>
        /// <param name="oArgs">CommandLine Args</param>
        private static void ShowSettingsInput(CommandLineArgs oArgs)
        {
            // ShowDialog blocks until the form closes. The finally block closes the form if it is
            // still visible and disposes it in every case.
            frmParameters frmParam = null;
            try
            {    
                frmParam = new frmParameters(oArgs);
                frmParam.ShowDialog();
            }
            catch(Exception exc)
            {
                throw exc;
            }
            finally
            {
                if(frmParam != null)
                {
                    if (frmParam.Visible)
                    {
                        frmParam.Close();
                    }
                    frmParam.Dispose();
                    frmParam = null;
                }
            }
        }

        /// <summary>
        /// This function will verify if the command line param is for CRA.
        /// </summary>
        /// <param name="oArgs">Command Line Parameters</param>
        /// <returns></returns>
        private static bool IsForCRA(CommandLineArgs oArgs)
        {
            // The CRA check needs SERVER and nothing that names a database or credentials. Any one
            // of DATABASE, WIN_AUTH, USER, PWD or ENCRYPTED makes it false.
            if ((string.IsNullOrEmpty(oArgs[APORConstants.WIZ_COMMANDARGS_SERVER_NAME])) ||
                (!string.IsNullOrEmpty(oArgs[APORConstants.WIZ_COMMANDARGS_DATABASE_NAME])))
            {
                return false;
            }
			else if (oArgs.GetBooleanValue(APORConstants.WIZ_COMMANDARGS_WIN_AUTH, false))
            {
                return false;   
            }
            else if ((!string.IsNullOrEmpty(oArgs[APORConstants.WIZ_COMMANDARGS_USER_NAME])) ||
                    (!string.IsNullOrEmpty(oArgs[APORConstants.WIZ_COMMANDARGS_USER_PWD])) ||
                    (oArgs.GetBooleanValue(APORConstants.WIZ_COMMANDARGS_PWD_ENCRYPTED, false)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This function will verify if the command line param is for non CRA.
        /// </summary>
        /// <param name="oArgs">Command Line Parameters</param>
        /// <returns></returns>
        private static bool IsForNonCRA(CommandLineArgs oArgs)
        {
            // The non-CRA check needs SERVER and DATABASE, and either WIN_AUTH or both USER and
            // PWD. PROC_DATABASE is not checked, so it can be missing.
            if((string.IsNullOrEmpty(oArgs[APORConstants.WIZ_COMMANDARGS_SERVER_NAME])) ||
                (string.IsNullOrEmpty(oArgs[APORConstants.WIZ_COMMANDARGS_DATABASE_NAME])))
            {
                return false;
            }
            else
            {
				if(!oArgs.GetBooleanValue(APORConstants.WIZ_COMMANDARGS_WIN_AUTH, false))
                {
					if((string.IsNullOrEmpty(oArgs[APORConstants.WIZ_COMMANDARGS_USER_NAME])) ||
						(string.IsNullOrEmpty(oArgs[APORConstants.WIZ_COMMANDARGS_USER_PWD])))
                    {
						return false;
					}
				}
            }
            return true;
        }
    }
}
