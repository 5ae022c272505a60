/*
 * Integration tests that run the built updater against the sample databases and compare the tables
 * with the data file kept in the source tree. DataFile is read once, and each test instance resets
 * the databases first. The 'SqlServer' collection is defined here with parallelization turned off,
 * so these tests and EncryptedPasswordTests never touch the shared databases at once. The tests
 * cover a first run and a repeated run for each table kind, a Kerberos login, and the failure
 * paths.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace TALLENEX.Wiz.Tests
{
    /// <summary>
    /// Parallel runs are turned off because Reset rewrites databases that every test in the
    /// collection uses.
    /// </summary>
    [CollectionDefinition("SqlServer", DisableParallelization = true)]
    public class SqlServerCollection { }

    /// <summary>The rate update through the built exe against the stand-in SQL Server.</summary>
    [Collection("SqlServer")]
    public class UpdateTests
    {
        /// <summary>
        /// Each line becomes its tab-separated fields, and the fourth field is the rate type that
        /// the Treasury test filters on.
        /// </summary>
        private static readonly string[][] DataFile = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "src", "Wiz", "APORUpdater", "APOR", "General_ReferenceRate.dat"))
            .Select(l => l.Split('\t')).ToArray();

        public UpdateTests() { StandIn.Reset(); }

        private static Updater Update(string database, string password = StandIn.Password)
        {
            return Updater.Run("/SERVER:" + StandIn.Server, "/DATABASE:" + database, "/USER:" + StandIn.User, "/PWD:" + password, "/SILENT");
        }

        /// <summary>A first run on General's sample data: 3 rates changed, 24 rows added.</summary>
        internal static void AssertGeneralUpdated(Updater run)
        {
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("3 rows updated in ReferenceRate Table", run.Log);
            Assert.Contains("24 rows inserted in ReferenceRate Table", run.Log);
            Assert.Contains("Update operation completed successfully", run.Log);
            // The 13 sample rows plus the 24 inserted make 37, which is DataFile.Length + 1. So 12
            // sample rows match file lines and one does not.
            Assert.Equal(DataFile.Length + 1, StandIn.Query("General", "SELECT * FROM ReferenceRate").Rows.Count);
        }

        private static string Row(DataRow r, params string[] columns)
        {
            // Dates and decimals are formatted the way the data file writes them, so rows can be
            // compared as text.
            return string.Join("\t", columns.Select(c => r[c] is DateTime d ? d.ToString("yyyy-MM-dd") : r[c] is decimal m ? m.ToString("0.00") : r[c].ToString()));
        }

        [Fact]
        public void ReferenceRate_UpdatesChangedAndInsertsMissingRows_Once()
        {
            Updater run = Update("General");
            AssertGeneralUpdated(run);

            DataTable table = StandIn.Query("General", "SELECT * FROM ReferenceRate");
            string[] rows = table.Rows.Cast<DataRow>().Select(r => Row(r, "Rate_Effective_Date", "Maturity", "Rate", "RateType", "RateSource")).ToArray();
            Assert.All(DataFile, line => Assert.Contains(string.Join("\t", line), rows));
            Assert.Contains("2026-10-26\t1\t6.05\t1\tF", rows);

            run = Update("General");
            Assert.Equal(0, run.ExitCode);
            // A second run finds nothing to change, and the ReferenceRate_Temp work table must be
            // gone afterwards.
            Assert.Contains("0 rows updated in ReferenceRate Table", run.Log);
            Assert.Contains("0 rows inserted in ReferenceRate Table", run.Log);
            Assert.Equal(0, StandIn.Query("General", "SELECT * FROM sysobjects WHERE name = 'ReferenceRate_Temp'").Rows.Count);
        }

        [Fact]
        public void TreasuryRate_TakesOnlyTreasuryRows_Once()
        {
            Updater run = Update("Treasury");
            Assert.Equal(0, run.ExitCode);
            Assert.Contains("1 rows updated in TreasuryRate Table", run.Log);
            Assert.Contains("9 rows inserted in TreasuryRate Table", run.Log);

            string[] rows = StandIn.Query("Treasury", "SELECT * FROM TreasuryRate").Rows.Cast<DataRow>().Select(r => Row(r, "Rate_Date", "Maturity", "Rate")).OrderBy(r => r).ToArray();
            // Only rows of rate type 3 may reach TreasuryRate. Both sides are compared on the
            // first three fields after sorting.
            Assert.Equal(DataFile.Where(l => l[3] == "3").Select(l => string.Join("\t", l.Take(3))).OrderBy(r => r), rows);

            run = Update("Treasury");
            Assert.Contains("0 rows updated in TreasuryRate Table", run.Log);
            Assert.Contains("0 rows inserted in TreasuryRate Table", run.Log);
        }

        /// <summary>
        /// /WIN_AUTH passes no user or password, yet the result must match the password login's.
        /// </summary>
        [Fact]
        public void WindowsLogin_UpdatesGeneralAsTheKerberosPrincipal()
        {
            // The ticket of aporuser@WIZ.TEST, taken by stubs/Kerberos/setup.sh; the SPN names localhost.
            AssertGeneralUpdated(Updater.Run("/SERVER:" + StandIn.Server.Replace("127.0.0.1", "localhost"), "/DATABASE:General", "/WIN_AUTH", "/SILENT"));
        }

        [Fact]
        public void Errors_AreLoggedAndEndWithMinusOne_LeavingNothingChanged()
        {
            Updater run = Update("NoRates");
            Assert.Equal(-1, run.ExitCode);
            Assert.Contains("[ERROR!] Neither ReferenceRate nor TreasuryRate table exists in the database.", run.Log);
            // The failed run must leave NoRates with no user tables.
            Assert.Equal(0, StandIn.Query("NoRates", "SELECT * FROM sysobjects WHERE xtype = 'U'").Rows.Count);

            run = Update("General", "wrong");
            Assert.Equal(-1, run.ExitCode);
            Assert.Contains("[ERROR!] Login failed for user 'aporuser'.", run.Log);
            Assert.DoesNotContain("Update operation completed successfully", run.Log);
            // When the login fails, the 13 sample rows stay as they were.
            Assert.Equal(13, StandIn.Query("General", "SELECT * FROM ReferenceRate").Rows.Count);
        }
    }
}
