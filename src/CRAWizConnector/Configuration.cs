/*
 * Reads the Wiz login credentials from the database, first through the output parameters of the
 * wiz_util_GetPostLogIn procedure and, if that call throws, from ObjectStore.dbo.Properties. The
 * password is then decrypted with CRAEncryption in AES mode first, falling back to non-AES mode
 * when the exception's HResult matches BASE_64_CONVERSION_ERROR.
 */
using System;
using TALLENEX.Wiz.Encryption;
using TALLENEX.Wiz.Common.DAL;
using TALLENEX.Wiz.Common;

namespace CRAWizConnector
{
    public class Configuration
    {
        private const int BASE_64_CONVERSION_ERROR = unchecked((int)0x80131500);
        private const string EVENT_SOURCE = "Configuration.VB";

        public Configuration() { }

        public object GetWizUserName(string BasicConnectionString)
        {
            string strvalue = "";
            object[] outParam = new object[1];

            try
            {
                DBUtility.ExecuteSP(BasicConnectionString, "wiz_util_GetPostLogIn", ref outParam, "", "");
                strvalue = outParam[0].ToString();
            }
            catch(Exception) { 
                // Any exception from the procedure call or from reading its output falls back to
                // the username row in the properties table.
                strvalue = DBUtility.GetScalarValue("SELECT [VALUE] FROM ObjectStore.dbo.Properties WHERE [PROPERTY]='username'", BasicConnectionString).ToString();
            }
            return strvalue;
        }

        public object GetWizPassword(string BasicConnectionString)
        {
            string strvalue = "";
            string decryptedvalue="";
            object[] outParam = new object[1];

            try
            {
                DBUtility.ExecuteSP(BasicConnectionString, "wiz_util_GetPostLogIn", ref outParam, "", "");
                strvalue = outParam[1].ToString();
            }
            catch (Exception)
            {
                strvalue = DBUtility.GetScalarValue("SELECT [VALUE] FROM ObjectStore.dbo.Properties WHERE [PROPERTY]='password'", BasicConnectionString).ToString();
            }

            try
            {
                // UseAES is a static setting on CRAEncryption, so it has to be set right before
                // each Decrypt call.
                CRAEncryption.UseAES = true;
                decryptedvalue = CRAEncryption.Decrypt(strvalue);
            }
            catch (Exception ex)
            {
                // Only this HResult triggers the non-AES retry; every other failure propagates
                // unchanged.
                if (ex.HResult == BASE_64_CONVERSION_ERROR)
                {
                  CRAEncryption.UseAES = false;

                  decryptedvalue = CRAEncryption.Decrypt(strvalue);
                }
                else
                {
                    throw;
                }
            }
            // Resetting after a successful decrypt by either path leaves non-AES as the mode for
            // the next caller.
            CRAEncryption.UseAES = false;

            return decryptedvalue;
        }
    }
}
