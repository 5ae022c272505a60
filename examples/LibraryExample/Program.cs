// Example of the libraries: SecurityLibrary, CRAEncryption and DBUtility against a SQL Server
// (here the stand-in). Usage: LibraryExample SERVER USER PASSWORD TEXT
using System;
using System.Data;
using TALLENEX.CRAWiz.Security;
using TALLENEX.CRAWiz.Security.Interface;
using TALLENEX.Wiz.Common.DAL;
using TALLENEX.Wiz.Encryption;

namespace LibraryExample
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string server = args[0], user = args[1], password = args[2], text = args[3];

            Console.WriteLine("SecurityLibrary");
            ISecurityLibrary security = new SecurityLibrary();
            string salt = security.GenerateSalt();
            string hash = security.GenerateHash(text, salt);
            Console.WriteLine("  salt: " + salt);
            Console.WriteLine("  hash of '" + text + "': " + hash);
            Console.WriteLine("  ValidateHash('" + text + "'): " + security.ValidateHash(hash, text, salt));
            Console.WriteLine("  ValidateHash('" + text + "!'): " + security.ValidateHash(hash, text + "!", salt));
            security.InitEncrypt("0123456789abcdef", "0123456789abcdef0123456789abcdef");
            string aes = security.Encrypt(text);
            Console.WriteLine("  AES: " + aes + " -> " + security.Decrypt(aes));

            Console.WriteLine("CRAEncryption");
            foreach (bool useAES in new[] { true, false })
            {
                CRAEncryption.UseAES = useAES;
                string encrypted = CRAEncryption.Encrypt(text);
                Console.WriteLine("  UseAES=" + useAES + ": " + encrypted + " -> " + CRAEncryption.Decrypt(encrypted));
            }
            CRAEncryption.UseAES = false;

            string general = "Data Source=" + server + ";Initial Catalog=General;User ID=" + user + ";Password=" + password;
            Console.WriteLine("DBUtility on " + server);
            DataTable rates = DBUtility.GetDataTableFromText("SELECT RateType, COUNT(*) AS Rates FROM ReferenceRate GROUP BY RateType ORDER BY RateType", general);
            foreach (DataRow row in rates.Rows)
                Console.WriteLine("  GetDataTableFromText: RateType " + row["RateType"] + " has " + row["Rates"] + " rates");
            Console.WriteLine("  GetScalarValue: latest rate date " + ((DateTime)DBUtility.GetScalarValue("SELECT MAX(Rate_Effective_Date) FROM ReferenceRate", general)).ToString("yyyy-MM-dd"));
            DataTable treasury = DBUtility.GetDataTable("GetRatesByType", general, 3);
            Console.WriteLine("  GetDataTable(GetRatesByType, 3): " + treasury.Rows.Count + " rows, first " + (treasury.Rows.Count > 0 ? treasury.Rows[0]["Maturity"] + " years at " + ((decimal)treasury.Rows[0]["Rate"]).ToString("0.00") : "none"));
            object[] output = new object[1];
            DBUtility.ExecuteSP(general, "CountRatesByType", ref output, 3, DBUtility.OUTPUT_PARAMETER_INDICATOR);
            Console.WriteLine("  ExecuteSP(CountRatesByType, 3, OUTPUT): " + output[0]);
            DBUtility.ExecuteSQLScriptFile(general, "General", "example.sql");
            foreach (DataRow row in DBUtility.GetDataTableFromText("SELECT Id, Note FROM ExampleNotes ORDER BY Id", general.Replace("General", "Samples")).Rows)
                Console.WriteLine("  ExecuteSQLScriptFile(example.sql): Samples.ExampleNotes " + row["Id"] + " '" + row["Note"] + "'");
        }
    }
}
