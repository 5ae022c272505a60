using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace TALLENEX.Wiz.Common.DAL
{
    /// <summary>
    /// ADO.NET Mapper. Using this class, you can directly get a DataReader, DataTable or DataSet from a SqlCommand object 
    /// using only a single line instruction. There is no need to declare SqlConnection, SqlCommand, SqlDataAdapter
    /// object etc. Instead these methods accept a ready-made SqlCommand object, or a stored procedure name / SQL statement
    /// together with a connection string, and fill the result as specified.
    /// </summary>
    public class DBUtility
    {
        /// <summary>
        /// Passing this exact string as a value marks that procedure parameter as Output instead of
        /// supplying a value; see DiscoverSPParams.
        /// </summary>
        public const string OUTPUT_PARAMETER_INDICATOR = "OUTPUT_PARAMETER_INDICATOR";

        public DBUtility()
		{
		}

        /// <summary>
        /// The Workstation ID joins the machine name and both years as text, e.g. "PC01", 2020 and
        /// 2021 give "PC0120202021".
        /// </summary>
        public static string GetConnectionString(string databaseServer, string databaseUserID, string databaseUserPassword, int censusYear, int activityYear)
        {
            string comp = System.Environment.MachineName;

            string workstationId;
            string connectionString = string.Empty;
            string CONN =
                "Data Source={0};Workstation ID={1};User ID={2};Password={3}";

            try
            {
                workstationId = comp + censusYear + activityYear;

                connectionString = string.Format(CONN, databaseServer,
                    workstationId, databaseUserID, databaseUserPassword);
            }
            catch
            {
            }

            return connectionString;
        }

        /// <summary>
        /// The Workstation ID is just the machine name. No Integrated Security key is set, so the
        /// server authenticates with the given user ID and password.
        /// </summary>
        public static string GetConnectionString(string databaseServer, string databaseUserID, string databaseUserPassword)
        {
            string comp = System.Environment.MachineName;

            string connectionString = string.Empty;
            string CONN =
                "Data Source={0};Workstation ID={1};User ID={2};Password={3}";

            try
            {
                connectionString = string.Format(CONN, databaseServer,
                    comp, databaseUserID, databaseUserPassword);
            }
            catch
            {
            } 

            return connectionString;
        }

        #region Mapping methods to DataTable
        /// <summary>
		/// This method automatically opens the connection (if needed), executes the SPROC/SQL statement and 
		/// gets back the result in form of a DataTable. All possible exceptions will be propogated to the 
		/// calling function/user. Connection is closed after retrieveing the data to release any resources.
		/// </summary>
		/// <param name="command">SqlCommand object with all the parameters added (if needed)</param>
		/// <returns></returns>
        public static DataTable GetDataTable(SqlCommand command)
        {
            if (command == null)
                throw (new NullReferenceException("Command"));
            if (command.Connection == null)
                throw (new NullReferenceException("Connection"));

            DataTable table = null;

            try
            {
                // The using disposes the command's connection when the method returns or throws.
                using (SqlConnection conn = command.Connection)
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(command);
                    table = new DataTable("SelectTable");  //Fill the dataset using default value.
                    // A connection the caller already opened is reused, but it is still closed and
                    // disposed here.
                    if ((conn.State != ConnectionState.Open))
                        conn.Open();
                    adapter.Fill(table);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return table;
        }

        public static DataTable GetDataTableFromText(string strSQL, string strConnectionString)
        {
            SqlCommand objCommand = new SqlCommand();
            objCommand.CommandText = strSQL;
            objCommand.Connection = new SqlConnection(strConnectionString);
            objCommand.CommandType = CommandType.Text;
            // A timeout of 0 means no limit; a long query blocks the caller until it ends.
            objCommand.CommandTimeout = 0;

            return GetDataTable(objCommand);
        }

        /// <summary>
        /// Gets a DataTable object from an automatically generated SqlCommand object 
        /// created using the specified stored procedure name and passing the specified paramets.
        /// </summary>
        /// <param name="strSPName">The name of the stored procedure.</param>
        /// <param name="strConnectionString">The connection string to use.</param>
        /// <param name="paramValues">The array of values to pass. Should be in the same order in which the parameters were defined in the SP.</param>
        /// <returns>DataTable with the required resultset</returns>
        public static DataTable GetDataTable(string strSPName, string strConnectionString, params object[] paramValues)
        {
            SqlCommand objCommand = DiscoverSPParams(strConnectionString, strSPName, paramValues);
            return GetDataTable(objCommand);
        }
        #endregion

        #region Mapping methods to DataReader

        /// <summary>
        /// Thie method automatically opens the connection, executes the SPROC/SQL statement and
        /// retrieves the results in form of a SqlDataReader. All possible exceptions will be 
        /// propagated to the calling function. Make sure that you close the returned SqlDataReader object 
        /// using the .Close() to release the open database connection
        /// </summary>
        /// <param name="command">SqlCommand object with all the parameters added (if needed)</param>
        /// <returns></returns>
        public static SqlDataReader GetDataReader(SqlCommand command)
        {
            if (command == null)
                throw (new NullReferenceException("Command"));
            if (command.Connection == null)
                throw (new NullReferenceException("Connection"));

            // The connection is opened before ExecuteReader. With CloseConnection it stays open
            // until the caller closes the returned reader.
            if (command.Connection.State != ConnectionState.Open)
                command.Connection.Open();
            // This overrides any timeout the caller set on the command.
            command.CommandTimeout = 0;
            try
            {
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // When ExecuteReader throws there is no reader to close the connection, so it is
                // closed here before rethrowing.
                command.Connection.Close();
                throw;
            }
        }


        public static SqlDataReader GetDataReaderFromText(string strSQL, string strConnectionString)
        {
            SqlCommand objCommand = new SqlCommand();
            objCommand.CommandText = strSQL;
            objCommand.Connection = new SqlConnection(strConnectionString);
            objCommand.CommandType = CommandType.Text;
            objCommand.CommandTimeout = 0;

            return GetDataReader(objCommand);
        }

        /// <summary>
        /// Gets a SqlDataReader object from an automatically generated SqlCommand object 
        /// created using the specified stored procedure name and passing the specified paramets.
        /// </summary>
        /// <param name="strSPName">The name of the stored procedure.</param>
        /// <param name="strConnectionString">The connection string to use.</param>
        /// <param name="paramValues">The array of values to pass. Should be in the same order in which the parameters were defined in the SP.</param>
        /// <returns>SqlDataReader with the required resultset</returns>
        public static SqlDataReader GetDataReader(string strSPName,string strConnectionString, params object[] paramValues) 
        {
            SqlCommand objCommand = DiscoverSPParams(strConnectionString, strSPName, paramValues);
            return GetDataReader(objCommand);
        }
        #endregion

        public static object GetScalarValue(string strSql, string strConnectionString)
        {
            SqlCommand objCommand = null;
            DataTable objDataTable = null;
            object objValue = null;

            try
            {
                // Each call opens and disposes its own connection.
                using (SqlConnection conn = new SqlConnection(strConnectionString))
                {
                    objCommand = new SqlCommand();
                    objCommand.CommandText = strSql;
                    objCommand.Connection = conn;
                    objCommand.CommandType = CommandType.Text;
                    objCommand.CommandTimeout = 0;
                    SqlDataAdapter objDataAdapter = new SqlDataAdapter(objCommand);
                    objDataTable = new DataTable("SelectTable");

                    conn.Open();
                    objDataAdapter.Fill(objDataTable);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Returns column 0 of row 0, or null when there are no rows. A SQL NULL comes back as
            // DBNull.Value, not null.
            if (objDataTable.Rows.Count > 0)
            {
                objValue = objDataTable.Rows[0][0];
            }

            return objValue;
        }

        /// <summary>
        /// Special version of the DataTable function for when we only need
        /// a single scalar value.
        /// </summary>
        /// <param name="strSPName"></param>
        /// <param name="strConnectionString"></param>
        /// <param name="paramValues"></param>
        /// <returns></returns>
        public static object GetScalarValueSPWithParams(string strSPName, string strConnectionString, params object[] paramValues)
        {
            DataTable objDataTable = null;
            object objValue = null;

            try
            {
                SqlCommand objCommand = DiscoverSPParams(strConnectionString, strSPName, paramValues);

                objDataTable = GetDataTable(objCommand);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Same rule as GetScalarValue: null for no rows, DBNull.Value for a SQL NULL.
            if (objDataTable.Rows.Count > 0)
            {
                objValue = objDataTable.Rows[0][0];
            }

            return objValue;
        }


        /// <summary>
        /// Fills one DataTable per result set the procedure returns. Note that the connection
        /// string comes first in this overload.
        /// </summary>
        public static DataSet GetDataSet(string strConnection, string strSpName, params object[] paramValues)
        {

            DataSet ds = null;
            SqlCommand sqlCommand = null;

            if (string.IsNullOrEmpty(strConnection))
                throw new ArgumentNullException("connection");

            if (string.IsNullOrEmpty(strSpName))
                throw new ArgumentNullException("spName");

            try
            {
                sqlCommand = DiscoverSPParams(strConnection, strSpName, paramValues);

                // DiscoverSPParams returns the connection closed, so it is opened here.
                using (SqlConnection conn = sqlCommand.Connection)
                {
                    SqlDataAdapter adapter = new SqlDataAdapter(sqlCommand);
                    ds = new DataSet("GetDataSet");
                    conn.Open();
                    adapter.Fill(ds);
                    conn.Close();
                }
            }
            catch
            {
                throw;
            }

            return ds;
        }

        /// <summary>
        /// Gets a DataSet object from an automatically generated SqlCommand 
        /// object created using the specified stored procedure name.
        /// </summary>
        /// <param name="strSPName">The name of the stored procedure.</param>
        /// <param name="strConnectionString">The connection string to use.</param>
        /// <returns>DataSet with the required resultset</returns>
        public static DataSet GetDataSet(string strSPName, string strConnectionString)
        {
            // No parameter discovery is done, so the procedure is called with no arguments. A call
            // with exactly two strings binds to this overload rather than the params one, and here
            // the procedure name comes first.
            SqlCommand objCommand = null;
            DataSet objDataSet = null;

            objCommand = new SqlCommand();
            objCommand.CommandText = strSPName;
            objCommand.Connection = new SqlConnection(strConnectionString);
            objCommand.CommandType = CommandType.StoredProcedure;
            objCommand.CommandTimeout = 0;

            try
            {
                using (SqlConnection conn = objCommand.Connection)
                {
                    SqlDataAdapter objDataAdapter = new SqlDataAdapter(objCommand);
                    objDataSet = new DataSet("GetDataSet"); //Fill the dataset using default value.

                    conn.Open();
                    objDataAdapter.Fill(objDataSet);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return objDataSet;
        }

        /// <summary>
        /// A timeout of 0 waits without limit.
        /// </summary>
        public static int ExecuteNonQuerySP(string strConnection, string strSpName, params object[] paramValues)
        {
            return ExecuteNonQuerySPWithTimeout(strConnection, strSpName, 0, paramValues);
        }

        public static int ExecuteNonQuerySPWithTimeout(string strConnection, string strSpName, int intCommandTimeout, params object[] paramValues)
        {
            if (string.IsNullOrEmpty(strConnection))
                throw new ArgumentNullException("connection");

            if (string.IsNullOrEmpty(strSpName))
                throw new ArgumentNullException("spName");

            int iResult = 0;

            try
            {
                SqlCommand sqlCommand = DiscoverSPParams(strConnection, strSpName, paramValues);
                sqlCommand.CommandType = CommandType.StoredProcedure;

                if (sqlCommand.Connection == null)
                    sqlCommand.Connection = new SqlConnection(strConnection);

                using (SqlConnection conn = sqlCommand.Connection)
                {
                    conn.Open();
                    // Set after discovery, which left the timeout at 0.
                    sqlCommand.CommandTimeout = intCommandTimeout;
                    // Returns the rows affected. This is -1 when the procedure uses SET NOCOUNT
                    // ON.
                    iResult = sqlCommand.ExecuteNonQuery();
                    conn.Close();
                }
            }
            catch
            {
                throw;
            }

            return iResult;
        }

        /// <summary>
        /// Executes a stored procedure with the specified parameters and returns its resultset.
        /// </summary>
        /// <param name="strConnection">The connection string to use</param>
        /// <param name="strSpName">The name of the stored procedure</param>
        /// <param name="paramValues">The values to pass, in the order in which the parameters were defined in the SP.</param>
        /// <returns>DataTable with the resultset of the stored procedure</returns>
        public static DataTable ExecuteSP(string strConnection, string strSpName, params object[] paramValues)
        {
            DataTable dt = null;

            if (string.IsNullOrEmpty(strConnection))
                throw new ArgumentNullException("connection");

            if (string.IsNullOrEmpty(strSpName))
                throw new ArgumentNullException("spName");

            try
            {
                SqlCommand sqlCommand = DiscoverSPParams(strConnection, strSpName, paramValues);
                dt = GetDataTable(sqlCommand);

            }
            catch
            {
                throw;
            }

            return dt;
        }


        /// <summary>
        /// output must be non-null on entry to receive values. On return it holds Output and
        /// InputOutput parameter values in declaration order, or null if there are none. Failures
        /// throw, so the method returns only 0.
        /// </summary>
        public static int ExecuteSP(string strConnection, string strSpName, ref object[] output, params object[] paramValues)
        {
            if (string.IsNullOrEmpty(strConnection))
                throw new ArgumentNullException("connection");

            if (string.IsNullOrEmpty(strSpName))
                throw new ArgumentNullException("spName");

            int iResult = -1;

            try
            {
                SqlCommand sqlCommand = DiscoverSPParams(strConnection, strSpName, paramValues);

                using (SqlConnection conn = sqlCommand.Connection)
                {
                    conn.Open();
                    sqlCommand.ExecuteNonQuery();
                    conn.Close();
                }

                if (output != null)
                {
                    ArrayList arylCollector = new ArrayList();

                    foreach (SqlParameter pram in sqlCommand.Parameters)
                    {
                        // DeriveParameters reports procedure OUTPUT parameters as InputOutput, so
                        // these are collected even when not marked with
                        // OUTPUT_PARAMETER_INDICATOR.
                        if (pram.Direction == ParameterDirection.Output ||
                            pram.Direction == ParameterDirection.InputOutput)
                            arylCollector.Add(pram.Value);
                    }

                    output = ((arylCollector.Count > 0) ? (arylCollector.ToArray()) : null);
                }

                iResult = 0;
            }
            catch
            {
                throw;
            }

            return iResult;
        }

        /// <summary>
        /// Reads the procedure's parameter list in a separate server round trip, then assigns
        /// paramValues by position. The returned command carries a closed connection that the
        /// caller opens and disposes.
        /// </summary>
        private static SqlCommand DiscoverSPParams(string strConnection, string strSpName, params object[] paramValues)
        {
            int iSize = 0;
            SqlCommand sqlCommand = new SqlCommand(strSpName);
            SqlConnection sqlConnection = new SqlConnection(strConnection);

            sqlCommand.Connection = sqlConnection;
            sqlCommand.CommandType = CommandType.StoredProcedure;
            sqlCommand.CommandTimeout = 0;

            sqlConnection.Open();
            try
            {
                SqlCommandBuilder.DeriveParameters(sqlCommand);
            }
            finally
            {
                sqlConnection.Close();
            }

            // The return value is listed first. Removing it makes paramValues[0] line up with the
            // first declared parameter.
            if (string.Compare(sqlCommand.Parameters[0].ParameterName, "@RETURN_VALUE") == 0)
                sqlCommand.Parameters.RemoveAt("@RETURN_VALUE");

            // A null paramValues counts as zero values.
            if (paramValues != null)
                iSize = paramValues.Length;

            // Values are assigned only when the counts match exactly. For example, with 3 declared
            // parameters and 2 values, none is assigned.
            if (sqlCommand.Parameters.Count == iSize)
            {
                for (int iIndex = 0; iIndex < iSize; iIndex++)
                {
                    // A null value is sent as SQL NULL.
                    if (paramValues[iIndex] == null)
                        sqlCommand.Parameters[iIndex].Value = DBNull.Value;
                    else
                    {
                        // The test compares ToString(), so any value whose text equals the
                        // indicator becomes an output marker.
                        string strValue = paramValues[iIndex].ToString();

                        if (string.Compare(strValue, OUTPUT_PARAMETER_INDICATOR) == 0)
                            sqlCommand.Parameters[iIndex].Direction = ParameterDirection.Output;
                        else
                            sqlCommand.Parameters[iIndex].Value = paramValues[iIndex];
                    }
                }
            }

            return sqlCommand;
        }

        public static DataTable GetListBySPWithParams(string strSpName, string strConnectionString, params object[] paramValues)
        {
            DataTable dtResult = null;

            try
            {
                SqlCommand objCommand = DiscoverSPParams(strConnectionString, strSpName, paramValues);

                dtResult = GetDataTable(objCommand);
            }
            catch
            {
                throw;
            }

            return dtResult;
        }        

        /// <summary>
        /// Executes a SQL based procedure and returns a boolean value.
        /// </summary>
        /// <param name="strConnection">SQL Connection String</param>
        /// <param name="strSQL">SQL Procedure text</param>
        /// <returns>False if the procedure has errors, otherwise True.</returns>
        public static bool ExecuteNonQuerySQL(string strConnection, string strSQL)
        {
            // A timeout of 0 means no limit.
            return ExecuteNonQuerySQL(strConnection, strSQL, 0);
        }

        /// <summary>
        /// Executes a SQL based procedure and returns a boolean value.
        /// </summary>
        /// <param name="strConnection">SQL Connection String</param>
        /// <param name="strSQL">SQL Procedure text</param>
        /// <param name="intCommandTimeout">Timeout in seconds.</param>
        /// <returns>False if the procedure has errors, otherwise True.</returns>
        public static bool ExecuteNonQuerySQL(string strConnection, string strSQL, int intCommandTimeout)
        {
            if (string.IsNullOrEmpty(strConnection))
                throw new ArgumentNullException("connection");

            if (string.IsNullOrEmpty(strSQL))
                throw new ArgumentNullException("strSQL");

            bool bResult = false;

            try
            {
                SqlCommand sqlCommand = new SqlCommand(strSQL);
                sqlCommand.CommandType = CommandType.Text;

                if (sqlCommand.Connection == null)
                    sqlCommand.Connection = new SqlConnection(strConnection);

                using (SqlConnection conn = sqlCommand.Connection)
                {
                    conn.Open();
                    sqlCommand.CommandTimeout = intCommandTimeout;
                    sqlCommand.ExecuteNonQuery();
                    conn.Close();
                    // Execution failures propagate as exceptions, so false is not returned on any
                    // path.
                    bResult = true;
                }
            }
            catch
            {
                throw;
            }

            return bResult;
        }

        public static bool ExecuteSQLScriptFile(string strConnection, string strDatabaseName, string filename)
        {
            // Reads the whole file into memory. Encoding comes from the byte order mark, else
            // UTF-8.
            String script = System.IO.File.ReadAllText(filename);

            // Splits on lines holding only GO, in any case, with optional spaces or tabs, because
            // SQL Server rejects GO inside a command. The \r? allows CRLF files. A line such as
            // "GO 2" is not a separator and stays in its batch.
            string[] batches = Regex.Split(script, @"^[ \t]*GO[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

            if (batches.Length > 0)
            {
                using (SqlConnection con = new SqlConnection(strConnection))
                {
                    con.Open();
                    try
                    {

                        // Default database for the script; a batch starting with USE switches it
                        // for the batches that follow.
                        con.ChangeDatabase(strDatabaseName);

                        for (int i = 0; i < batches.Length; i++)
                        {
                            // Skips whitespace-only batches, e.g. the text between two consecutive
                            // GO lines.
                            if (batches[i].Replace("\r", "").Replace("\n", "").Trim() != "")
                            {

                                // Takes the database name from the rest of the first line. "USE
                                // Sales\r\nSELECT 1" gives endpos 9, Substring(3, 6) gives "
                                // Sales", trimmed to "Sales". The batch itself still runs
                                // afterwards.
                                if (batches[i].Trim().ToUpper().StartsWith("USE"))
                                {
                                    int startpos = batches[i].Trim().ToUpper().IndexOf("USE");
                                    int endpos = batches[i].Trim().IndexOfAny(new char[] { '\r', '\n' });
                                    // A one-line batch has no line break, so the name runs to the
                                    // end of the text.
                                    if (endpos < 0)
                                        endpos = batches[i].Trim().Length;
                                    string strDB = batches[i].Trim().Substring(startpos + 3, endpos - startpos - 3).Trim();

                                    con.ChangeDatabase(strDB);
                                }

                                SqlCommand cmd = con.CreateCommand();
                                cmd.CommandTimeout = 0;
                                cmd.CommandType = CommandType.Text;
                                cmd.CommandText = batches[i];
                                cmd.ExecuteNonQuery();

                            }
                        }
                        con.Close();
                    }
                    catch (Exception)
                    {
                        con.Close();
                        throw;
                    }
                }
            }
            // Reached only when every batch ran; any failure throws instead.
            return true;

        }
    }
}
