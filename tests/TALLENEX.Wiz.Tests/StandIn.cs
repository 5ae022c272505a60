/*
 * Supplies the server address and login that the integration tests use, a way to rebuild the
 * sample databases, and helpers to query or run SQL against them. Reset feeds the setup script to
 * psql, run as the postgres user, so each test class that calls it in its constructor starts from
 * the same data.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TALLENEX.Wiz.Tests
{
    /// <summary>The stand-in SQL Server that .ci/run starts (port TDS_PORT, else 14330) and its sample databases.</summary>
    internal static class StandIn
    {
        /// <summary>
        /// TDS_PORT overrides the port. The comma form is the host,port syntax that SQL Server
        /// connection strings take.
        /// </summary>
        public static readonly string Server = "127.0.0.1," + (Environment.GetEnvironmentVariable("TDS_PORT") ?? "14330");
        public const string User = "aporuser", Password = "AporPass1";

        /// <summary>Lays the sample databases anew with the stand-in's setup script.</summary>
        public static void Reset()
        {
            // The script is looked up two folders above the folder of the test binaries.
            string script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "stubs", "SqlServer", "setup.sql");
            ProcessStartInfo psi = new ProcessStartInfo("runuser", "-u postgres -- psql -q -v ON_ERROR_STOP=1 -f -")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
            };
            using (Process p = Process.Start(psi))
            {
                p.StandardInput.Write(File.ReadAllText(script));
                p.StandardInput.Close();
                p.WaitForExit();
                // With ON_ERROR_STOP set, a failing statement gives a nonzero exit, which fails
                // the calling test.
                Assert.Equal(0, p.ExitCode);
            }
        }

        public static string ConnectionString(string database, string user = User, string password = Password)
        {
            // With Pooling=false each call opens a new connection rather than reusing a pooled
            // one.
            return "Data Source=" + Server + ";Initial Catalog=" + database + ";User ID=" + user + ";Password=" + password + ";Pooling=false";
        }

        public static DataTable Query(string database, string sql)
        {
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, ConnectionString(database)))
            {
                DataTable table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        public static int Execute(string connectionString, string sql)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                // Returns the affected row count that ExecuteNonQuery reports.
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
