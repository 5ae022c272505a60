using System;
using System.Data;
using System.IO;
using System.Linq;
using TALLENEX.Wiz.Common.DAL;
using Xunit;

namespace TALLENEX.Wiz.Tests
{
    /// <summary>DBUtility against the stand-in SQL Server's sample databases.</summary>
    [Collection("SqlServer")]
    public class DBUtilityTests
    {
        private static readonly string General = StandIn.ConnectionString("General");

        public DBUtilityTests() { StandIn.Reset(); }

        [Fact]
        public void EmptyConnectionOrProcedureName_IsRejected()
        {
            object[] output = new object[1];
            // Each overload names the rejected argument in ParamName (connection, spName or
            // strSQL), whether it was given as "" or as null.
            Assert.Equal("connection", Assert.Throws<ArgumentNullException>(() => DBUtility.ExecuteSP("", "CountRatesByType")).ParamName);
            Assert.Equal("spName", Assert.Throws<ArgumentNullException>(() => DBUtility.ExecuteSP(General, "", ref output)).ParamName);
            Assert.Equal("spName", Assert.Throws<ArgumentNullException>(() => DBUtility.GetDataSet(General, null, 3)).ParamName);
            Assert.Equal("connection", Assert.Throws<ArgumentNullException>(() => DBUtility.ExecuteNonQuerySPWithTimeout(null, "CountRatesByType", 5)).ParamName);
            Assert.Equal("strSQL", Assert.Throws<ArgumentNullException>(() => DBUtility.ExecuteNonQuerySQL(General, "")).ParamName);
        }

        [Fact]
        public void SqlText_GivesTablesAndScalars()
        {
            DataTable table = DBUtility.GetDataTableFromText("SELECT Maturity, Rate FROM ReferenceRate WHERE RateType = '3' ORDER BY Maturity", General);
            Assert.Equal(new[] { 1, 5, 10 }, table.Rows.Cast<DataRow>().Select(r => (int)r["Maturity"]));
            Assert.Equal(13, Convert.ToInt32(DBUtility.GetScalarValue("SELECT COUNT(*) FROM ReferenceRate", General)));
            // A query that returns no rows gives null rather than DBNull.
            Assert.Null(DBUtility.GetScalarValue("SELECT Rate FROM ReferenceRate WHERE 1 = 2", General));
            // Deleting the three type-2 rows leaves 13 - 3 = 10.
            Assert.True(DBUtility.ExecuteNonQuerySQL(General, "DELETE FROM ReferenceRate WHERE RateType = '2'"));
            Assert.Equal(10, Convert.ToInt32(DBUtility.GetScalarValue("SELECT COUNT(*) FROM ReferenceRate", General)));
        }

        [Fact]
        public void StoredProcedures_GiveRowsReadersDataSetsAndOutputParameters()
        {
            // Parameters are derived from the procedure; @RETURN_VALUE is dropped, values follow in order.
            DataTable rates = DBUtility.GetDataTable("GetRatesByType", General, 3);
            Assert.Equal(new[] { 1, 5, 10 }, rates.Rows.Cast<DataRow>().Select(r => (int)r["Maturity"]));
            using (IDataReader reader = DBUtility.GetDataReader("GetRatesByType", General, 1))
            {
                int rows = 0;
                while (reader.Read()) rows++;
                Assert.Equal(7, rows);
            }
            Assert.Equal(3, DBUtility.GetDataSet(General, "GetRatesByType", 2).Tables[0].Rows.Count);
            // The scalar is the first column of the first row that the procedure returns for rate
            // type 2.
            Assert.Equal(new DateTime(2026, 11, 2), DBUtility.GetScalarValueSPWithParams("GetRatesByType", General, 2));

            // OUTPUT_PARAMETER_INDICATOR makes the parameter an output one instead of sending it as a value.
            object[] output = new object[1];
            // ExecuteSP returns 0 here, and output[0] receives the count for rate type 1, which is
            // 7.
            Assert.Equal(0, DBUtility.ExecuteSP(General, "CountRatesByType", ref output, 1, DBUtility.OUTPUT_PARAMETER_INDICATOR));
            Assert.Equal(new object[] { 7 }, output);
        }

        [Fact]
        public void ScriptFile_RunsEachGoBatch_InTheDatabaseNamedThenInTheOneUseNames()
        {
            string script = Path.GetTempFileName();
            File.WriteAllText(script, "CREATE TABLE BeforeUse (Id int)\r\ngo\r\nUSE Samples\r\nGO\r\nCREATE TABLE AfterUse (Id int)\r\nGo\r\n"
                + "INSERT INTO AfterUse VALUES (1)\r\nINSERT INTO AfterUse VALUES (2)\r\n");
            // The connection names NoRates, but the script runs in General until USE Samples moves
            // the later batches there. GO matches in any case, and the last batch needs none.
            Assert.True(DBUtility.ExecuteSQLScriptFile(StandIn.ConnectionString("NoRates"), "General", script));

            string tables = "SELECT name FROM sysobjects WHERE xtype = 'U' AND name IN ('BeforeUse', 'AfterUse')";
            // sysobjects reports beforeuse in lower case because unquoted names are stored folded
            // to lower case. AfterUse is absent from General, and NoRates holds neither table.
            Assert.Equal(new[] { "beforeuse" }, StandIn.Query("General", tables).Rows.Cast<DataRow>().Select(r => r[0].ToString()));
            Assert.Equal(0, StandIn.Query("NoRates", tables).Rows.Count);
            Assert.Equal(2, StandIn.Query("Samples", "SELECT * FROM AfterUse").Rows.Count);

            // LF line ends: USE names the database on its own line, the batch's statements follow.
            File.WriteAllText(script, "USE Samples\nCREATE TABLE LineFeeds (Id int)\nINSERT INTO LineFeeds VALUES (1)\n");
            // Without GO the whole file is one batch, and its statements after USE still run in
            // Samples.
            Assert.True(DBUtility.ExecuteSQLScriptFile(StandIn.ConnectionString("NoRates"), "General", script));
            Assert.Equal(1, StandIn.Query("Samples", "SELECT * FROM LineFeeds").Rows.Count);
        }
    }
}
