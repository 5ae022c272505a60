/*
 * Loads rate rows from a tab-delimited resource embedded in the assembly into a SQL Server
 * database. It merges them into ReferenceRate when that table exists, and otherwise into
 * TreasuryRate. The constructor resolves the connection string from command-line settings and sets
 * the UI mode; ProcessUpdate then sets up progress reporting and hands off to UpdateAPORData. That
 * method copies the resource to a temp file with SaveResourceToFile, then inside one serializable
 * transaction creates the staging table ReferenceRate_Temp, fills it via GetDataFromFile and
 * SqlBulkCopy, updates and inserts from staging into the target, drops staging and commits.
 * Further helpers split a GO-separated script resource into batches and build guarded per-row
 * INSERT statements.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Reflection;
using System.IO;
using TALLENEX.Wiz.Common;
using Microsoft.ApplicationBlocks.Data;
using System.Collections;



namespace TALLENEX.Wiz.APORUpdater
{
    public class UpdateController
    {
        /// <summary>
        /// Used as the temp file name and also as the section header written into schema.ini, so
        /// both always refer to the same file.
        /// </summary>
        private const string OUTPUT_FILENAME = "General_ReferenceRate.txt";
        /// <summary>
        /// Filled by the constructor and used by UpdateAPORData to open its connection.
        /// </summary>
        private string strConnectionString = "";
        private string strProcDatabase = "";

        /// <summary>
        /// Any failure to build settings is rethrown to the caller. The finally block still runs,
        /// so the UI mode is applied even when construction fails. SILENT defaults to false, so the
        /// UI is shown unless the argument is set to true.
        /// </summary>
        public UpdateController(CommandLineArgs oArgs)
        {
            try
            {
                // A null result is turned into an exception rather than leaving an empty
                // connection string for UpdateAPORData.
                BaseSettings oSettings = SettingsFactory.GetSettings(oArgs);
                if (oSettings == null)
                {
                    throw new Exception("Error generating the connection string. Please check...");
                }

                strConnectionString = oSettings.GetConnectionString();
                strProcDatabase = oSettings.ProcDatabaseName;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // DisplayUI is the inverse of SILENT; SwitchUIDisplay is called only when the UI
                // is to be shown.
                UIManager.DisplayUI = !oArgs.GetBooleanValue("SILENT", false);
                if (UIManager.DisplayUI)
                {
                    UIManager.SwitchUIDisplay(true);
                }
            }

        }

        /// <summary>
        /// Declares one main step and nine sub-steps. The nine matches the sub-progress calls in
        /// UpdateAPORData that report a completed step (value 1): connection, table check,
        /// transaction, staging table, data prepared, bulk insert, update count, insert count and
        /// staging drop. It returns true only after a commit. Failures before the transaction
        /// begins, such as a failed connection or missing tables, propagate as exceptions instead
        /// of returning false.
        /// </summary>
        public bool ProcessUpdate()
        {
            InfoManager.ManageMainChanges("Updating Data", 0, 1);
            InfoManager.ManageSubChanges("Updating Data", 0, 9);

            return UpdateAPORData();
        }

        /// <summary>
        /// Returns true after commit and false after a rollback. Errors raised before the
        /// transaction starts are thrown rather than reported through InfoManager.
        /// </summary>
        private bool UpdateAPORData()
        {
            InfoManager.ManageMainProgress("Updating APOR Data", 0);
            InfoManager.ManageSubProgress("", 0);
            InfoManager.ManageSubProgress("Updating APOR Data", 0);
            InfoManager.ManageSubProgress("Establishing the connection", 0);
            // The using block disposes the connection. The finally block below also closes it
            // explicitly after any pending rollback.
            using (SqlConnection sqlConn = new SqlConnection(strConnectionString))
            {
                sqlConn.Open();
                InfoManager.ManageSubProgress("Connection established successfully", 1);

                //Check existence of required tables
                InfoManager.ManageSubProgress("Checking existence of the required tables", 0);
                bool bTargetTableFound = false;
                // sysobjects with xtype 'U' restricts the match to user tables. The scalar count
                // is parsed through ToString, so a value of 1 or more selects the ReferenceRate
                // path.
                string sQuery = "SELECT COUNT(*) FROM sysobjects WHERE name = N'ReferenceRate' AND xtype='U'";
                if (int.Parse(SqlHelper.ExecuteScalar(sqlConn, CommandType.Text, sQuery).ToString()) > 0)
                {
                    bTargetTableFound = true;
                }
                else
                {
                    // TreasuryRate is checked only when ReferenceRate is absent. When neither
                    // table exists the method throws before any file or transaction is created.
                    sQuery = "SELECT COUNT(*) FROM sysobjects WHERE name = N'TreasuryRate' AND xtype='U'";
                    if (int.Parse(SqlHelper.ExecuteScalar(sqlConn, CommandType.Text, sQuery).ToString()) == 0)
                    {
                        throw new Exception("Neither ReferenceRate nor TreasuryRate table exists in the database. Please check...");
                    }
                }
                InfoManager.ManageSubProgress("All required tables are found in the database", 1);

                // The path is computed before the try block so the finally block can delete the
                // file on every exit after the transaction starts.
                string sFilePath = Path.Combine(Path.GetTempPath(), OUTPUT_FILENAME);

                InfoManager.ManageSubProgress("Setting Transaction and Isolation Level", 0);
                
                // Sets the session isolation level and then begins a transaction at the same
                // level. Serializable range locks stop concurrent writers from adding matching key
                // rows between the UPDATE and the anti-join INSERT below.
                sQuery = "SET TRANSACTION ISOLATION LEVEL SERIALIZABLE";
                SqlHelper.ExecuteNonQuery(sqlConn, CommandType.Text, sQuery);

                SqlTransaction sqlTrans = sqlConn.BeginTransaction(IsolationLevel.Serializable);
                InfoManager.ManageSubProgress("Transaction and Isolation Level set successfully", 1);

                try
                {
                    InfoManager.ManageSubProgress("Creating Temporary Table", 0);
                    // Drops any leftover staging table from an earlier run. This runs inside the
                    // transaction, so the drop is undone if a later step fails.
                    sQuery = "IF EXISTS(SELECT * FROM sysobjects WHERE name = N'ReferenceRate_Temp' AND xtype='U')";
                    sQuery += Environment.NewLine + "DROP TABLE ReferenceRate_Temp";
                    SqlHelper.ExecuteNonQuery(sqlTrans, CommandType.Text, sQuery);

                    if (bTargetTableFound)
                    {
                        // WHERE 1 = 2 matches no rows, so SELECT INTO copies only ReferenceRate's
                        // column layout. Staging then has the same columns in the same order,
                        // which the INSERT ... SELECT T.* below depends on.
                        sQuery = "SELECT * INTO ReferenceRate_Temp FROM ReferenceRate WHERE 1 = 2";
                    }
                    else
                    {
                        // When only TreasuryRate exists, staging gets a fixed five-column layout
                        // in the same order as the fields in each data line.
                        sQuery = "CREATE TABLE ReferenceRate_Temp(Rate_Effective_Date datetime NOT NULL";
                        sQuery += Environment.NewLine + ", Maturity int NOT NULL, Rate decimal(5, 2), RateType char(1)";
                        sQuery += Environment.NewLine + ", RateSource char(1))";
                    }

                    SqlHelper.ExecuteNonQuery(sqlTrans, CommandType.Text, sQuery);
                    InfoManager.ManageSubProgress("Temporary Table created successfully", 1);



                    //Prepare Data and save it in a temporary file
                    InfoManager.ManageSubProgress("Preparing Data", 0);
                    // SaveResourceToFile either returns true or throws, so a thrown error reaches
                    // the catch below and triggers a rollback.
                    if (!SaveResourceToFile(sFilePath))
                    {
                        throw new Exception("Error saving data to temporary file. Please check...");
                    }

                    // Writes schema.ini next to the data file, declaring no header row and
                    // tab-delimited format, which is the same layout GetDataFromFile assumes.
                    // FileMode.Create overwrites any existing schema.ini.
                    FileStream fileSchema = new FileStream(Path.GetDirectoryName(sFilePath) + @"\schema.ini", FileMode.Create, FileAccess.Write);
                    StreamWriter sSchema = new StreamWriter(fileSchema);

                    sSchema.WriteLine("[" + Path.GetFileName(sFilePath) + "]" + Environment.NewLine + "ColNameHeader = FALSE" + Environment.NewLine + "Format = TabDelimited" + Environment.NewLine);

                    sSchema.Close();
                    fileSchema.Close();

                    //set up data adapter for bulk insert
                    System.Data.DataTable dt;
                    SqlBulkCopy sqlBulkCopy;

                    InfoManager.ManageSubProgress("Data prepared successfully", 1);

                    //Insert Data
                    InfoManager.ManageSubProgress("Inserting Data into Temporary Table", 0);
                    // Passes the transaction so the empty staging table created in this
                    // transaction can be read to obtain typed columns.
                    dt = GetDataFromFile(sFilePath, sqlTrans);

                    // The bulk copy must be enlisted in the open transaction so the rows it writes
                    // are committed or rolled back together with the merge. With default options,
                    // columns are mapped by ordinal.
                    sqlBulkCopy = new SqlBulkCopy(sqlConn, SqlBulkCopyOptions.Default, sqlTrans);
                    sqlBulkCopy.DestinationTableName = "ReferenceRate_Temp";
                    sqlBulkCopy.WriteToServer(dt);

                    InfoManager.ManageSubProgress("Data inserted successfully into Temporary Table", 1);

                    int iRowCount = 0;

                    if (bTargetTableFound) //ReferenceRate
                    {
                        InfoManager.ManageSubProgress("Updating existing Data in ReferenceRate Table", 0);

                        // Matches on the key (effective date, maturity, rate type) and changes
                        // only rows whose Rate or RateSource differ. The reported count therefore
                        // covers real changes, not every matched row.
                        sQuery = "UPDATE ReferenceRate";
                        sQuery += Environment.NewLine + "SET Rate_Effective_Date = T.Rate_Effective_Date, Maturity = T.Maturity";
                        sQuery += Environment.NewLine + ", Rate = T.Rate, RateType = T.RateType, RateSource = T.RateSource";
                        sQuery += Environment.NewLine + "FROM ReferenceRate AS R INNER JOIN ReferenceRate_Temp AS T";
                        sQuery += Environment.NewLine + "ON R.Rate_Effective_Date = T.Rate_Effective_Date AND R.Maturity = T.Maturity AND R.RateType = T.RateType";
                        sQuery += Environment.NewLine + "WHERE R.Rate <> T.Rate OR R.RateSource <> T.RateSource";

                        iRowCount = SqlHelper.ExecuteNonQuery(sqlTrans, CommandType.Text, sQuery);

                        InfoManager.ManageSubProgress(iRowCount.ToString() + " rows updated in ReferenceRate Table", 1);

                        InfoManager.ManageSubProgress("Inserting missing Data in ReferenceRate Table", 0);

                        // The RIGHT JOIN combined with the IS NULL test keeps only staging rows
                        // that have no key match in ReferenceRate. Those rows are inserted, so
                        // running the update again does not duplicate keys.
                        sQuery = "INSERT INTO ReferenceRate";
                        sQuery += Environment.NewLine + "SELECT T.* FROM ReferenceRate AS R RIGHT JOIN ReferenceRate_Temp AS T";
                        sQuery += Environment.NewLine + "ON R.Rate_Effective_Date = T.Rate_Effective_Date AND R.Maturity = T.Maturity AND R.RateType = T.RateType";
                        sQuery += Environment.NewLine + "WHERE R.Rate_Effective_Date IS NULL";

                        iRowCount = SqlHelper.ExecuteNonQuery(sqlTrans, CommandType.Text, sQuery);

                        InfoManager.ManageSubProgress(iRowCount.ToString() + " rows inserted in ReferenceRate Table", 1);
                    }
                    else //TreasuryRate
                    {
                        InfoManager.ManageSubProgress("Updating existing Data in TreasuryRate Table", 0);

                        // Only staging rows with RateType 3 feed TreasuryRate, matched on date and
                        // maturity. Example: staging holds (date D, maturity 5, type 3, rate 4.10)
                        // and TreasuryRate holds (D, 5, 4.00), so one row is updated and the count
                        // shown is 1.
                        sQuery = "UPDATE TreasuryRate";
                        sQuery += Environment.NewLine + "SET Rate_Date = T.Rate_Effective_Date, Maturity = T.Maturity, Rate = T.Rate";
                        sQuery += Environment.NewLine + "FROM TreasuryRate AS R INNER JOIN ReferenceRate_Temp AS T";
                        sQuery += Environment.NewLine + "ON R.Rate_Date = T.Rate_Effective_Date AND R.Maturity = T.Maturity AND T.RateType = 3";
                        sQuery += Environment.NewLine + "WHERE R.Rate <> T.Rate";

                        iRowCount = SqlHelper.ExecuteNonQuery(sqlTrans, CommandType.Text, sQuery);

                        InfoManager.ManageSubProgress(iRowCount.ToString() + " rows updated in TreasuryRate Table", 1);

                        InfoManager.ManageSubProgress("Inserting missing Data in TreasuryRate Table", 0);

                        // The ON clause joins on date and maturity only, and the RateType 3 filter
                        // sits in WHERE. A staging row is inserted only when it is type 3 and no
                        // TreasuryRate row shares its date and maturity.
                        sQuery = "INSERT INTO TreasuryRate(Rate_Date, Maturity, Rate)";
                        sQuery += Environment.NewLine + "SELECT T.Rate_Effective_Date, T.Maturity, T.Rate";
                        sQuery += Environment.NewLine + "FROM TreasuryRate AS R RIGHT JOIN ReferenceRate_Temp AS T";
                        sQuery += Environment.NewLine + "ON R.Rate_Date = T.Rate_Effective_Date AND R.Maturity = T.Maturity";
                        sQuery += Environment.NewLine + "WHERE R.Rate_Date IS NULL AND T.RateType = 3";

                        iRowCount = SqlHelper.ExecuteNonQuery(sqlTrans, CommandType.Text, sQuery);

                        InfoManager.ManageSubProgress(iRowCount.ToString() + " rows inserted in TreasuryRate Table", 1);

                    }

                    InfoManager.ManageSubProgress("Removing the Temporary Table", 0);
                    // Staging is dropped before commit, so a successful run leaves only the target
                    // table changed.
                    sQuery = "IF EXISTS(SELECT * FROM sysobjects WHERE name = N'ReferenceRate_Temp' AND xtype='U')";
                    sQuery += Environment.NewLine + "DROP TABLE ReferenceRate_Temp";
                    SqlHelper.ExecuteNonQuery(sqlTrans, CommandType.Text, sQuery);

                    InfoManager.ManageSubProgress("Temporary Table removed successfully", 1);

                    sqlTrans.Commit();
                    // Clearing the reference after commit keeps the catch and finally blocks from
                    // attempting a rollback on a committed transaction.
                    sqlTrans = null;

                    InfoManager.ManageSubProgress("APOR Data Update Completed", 0);
                    InfoManager.ManageMainProgress("APOR Data Update Completed", 1);

                    return true;
                }
                catch (Exception ex)
                {
                    if (sqlTrans != null)
                    {
                        // The rollback undoes the staging drop and create, the bulk insert and any
                        // merge statements. The error is then reported and false is returned
                        // instead of being thrown.
                        sqlTrans.Rollback();
                        sqlTrans = null;
                    }
                    InfoManager.ManageError(ex);
                    return false;
                }
                finally
                {
                    //delete the temporary file 
                    if (File.Exists(sFilePath))
                    {
                        // Only the data file is deleted here; schema.ini is left in the temp
                        // folder.
                        File.Delete(sFilePath);
                    }

                    //close the connection
                    if (sqlConn != null)
                    {
                        if (sqlConn.State != ConnectionState.Closed)
                        {
                            // Rolls back only when the transaction was neither committed nor
                            // already rolled back and cleared above.
                            if (sqlTrans != null)
                            {
                                sqlTrans.Rollback();
                            }
                            sqlConn.Close();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Reads a script from an embedded resource and treats any line that is GO after trimming,
        /// in any case, as a batch separator. Each non-blank batch runs in the given transaction.
        /// Example: lines "A", "go", "GO", "B" run batch A, skip the empty batch, then run B once
        /// the loop ends. It returns true, and any SQL error propagates to the caller.
        /// </summary>
        private bool ExecuteSQLFile(string sFile, SqlTransaction oTrans)
        {
            string strQuery = "";
            using (StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(sFile)))
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().ToUpper() != "GO")
                        {
                            strQuery += Environment.NewLine + line;
                        }
                        else
                        {
                            // Batches containing only line breaks or spaces are skipped, so
                            // consecutive GO lines do not send empty commands.
                            if (strQuery.Replace(Environment.NewLine, "").Trim() != "")
                            {
                                SqlHelper.ExecuteNonQuery(oTrans, CommandType.Text, strQuery);
                            }
                            strQuery = "";
                        }
                    }

                    //execute the unclosed query, if there's one and if there are any statements
                    if (strQuery.Replace(Environment.NewLine, "").Trim() != "")
                    {
                        SqlHelper.ExecuteNonQuery(oTrans, CommandType.Text, strQuery);
                        strQuery = "";
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    reader.Close(); //close the stream
                }
            }
        }

        /// <summary>
        /// Selects the empty staging table to get a DataTable with its column types. Each file line
        /// is split on tabs, and only lines whose field count equals the column count are added;
        /// blank or short lines are skipped silently. Fields are assigned by position as strings
        /// into those typed columns. Reading stops when Peek reports end of stream.
        /// </summary>
        private System.Data.DataTable GetDataFromFile(String sFilePath, SqlTransaction oTrans)
        {
            StreamReader objReader = null;
            string[] arrValues = null;
            try
            {
                System.Data.DataTable dt = SqlHelper.ExecuteDataset(oTrans, CommandType.Text, "SELECT * FROM ReferenceRate_Temp").Tables[0];


                objReader = new StreamReader(sFilePath);
                while (objReader.Peek() >= 0)
                {
                    arrValues = objReader.ReadLine().Split("\t".ToCharArray());
                    if (arrValues.Length == dt.Columns.Count)
                    {
                        DataRow dr = dt.NewRow();
                        for (int iPointer = 0; iPointer < dt.Columns.Count; iPointer++)
                        {
                            dr[iPointer] = arrValues[iPointer];
                        }
                        dt.Rows.Add(dr);
                    }
                }
                return dt;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (objReader != null)
                {
                    objReader.Close();
                }
            }
        }

        /// <summary>
        /// Copies the embedded data resource's full text into the file at sFilePath, overwriting
        /// any existing file. It returns true or lets the exception propagate; both streams are
        /// closed by their finally blocks and using blocks.
        /// </summary>
        private bool SaveResourceToFile(string sFilePath)
        {
            using (StreamReader sTemplate = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("TALLENEX.Wiz.APORUpdater.APOR.General_ReferenceRate.dat")))
            {
                try
                {
                    using (StreamWriter sTempFile = new StreamWriter(sFilePath))
                    {
                        try
                        {
                            sTempFile.Write(sTemplate.ReadToEnd());

                            return true;
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            sTempFile.Close(); //close the stream
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    sTemplate.Close(); //close the stream
                }
            }

        }

        /// <summary>
        /// For each line of the embedded resource with exactly five tab-separated fields, builds
        /// one statement: an IF NOT EXISTS check on effective date, maturity and rate type,
        /// followed by an INSERT of all five values into General.dbo.ReferenceRate. Lines with any
        /// other field count are skipped.
        /// </summary>
        private ArrayList getReferenceRateStatements()
        {
            //Local Variables
            ArrayList _alist = new ArrayList();
            string _strQuery = "";
            string _strData = "";
            string[] _strRow = null;

            // The INSERT part is shared by every statement; only the VALUES list in _strAppend2
            // changes per line.
            string _strAppend1 = "\tINSERT INTO General.dbo.ReferenceRate(Rate_Effective_Date, Maturity, Rate, RateType, RateSource)";
            _strAppend1 = _strAppend1 + Environment.NewLine + "\tVALUES (";
            string _strAppend2 = "";

            string _strAppend3 = "IF NOT EXISTS(SELECT * FROM General.dbo.ReferenceRate";
            _strAppend3 = _strAppend3 + Environment.NewLine + "WHERE";
            string _strAppend4 = "";


            //Read the file and build the statements
            StreamReader sReader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("TALLENEX.Wiz.APORUpdater.General_ReferenceRate.dat"));

            try
            {
                //while the file is not over, read data from it
                while (!(sReader.EndOfStream))
                {
                    _strData = sReader.ReadLine();
                    _strRow = _strData.Split("\t".ToCharArray());
                    //5 tab-separated fields are expected per line
                    if (_strRow.Length == 5)
                    {
                        // Convert.ToDateTime parses with the current culture and throws on an
                        // unparseable date, which stops the loop. The date is rewritten as a
                        // quoted dd-MMM-yyyy HH:mm:ss literal, while the other four fields are
                        // placed in the SQL text exactly as read.
                        _strAppend2 = "'" + String.Format("{0:dd-MMM-yyyy HH:mm:ss}", Convert.ToDateTime(_strRow[0])) + "'";
                        _strAppend2 = _strAppend2 + ", " + _strRow[1];
                        _strAppend2 = _strAppend2 + ", " + _strRow[2];
                        _strAppend2 = _strAppend2 + ", " + _strRow[3];
                        _strAppend2 = _strAppend2 + ", " + _strRow[4] + ")";

                        // The existence check uses the same key as the merge in UpdateAPORData
                        // (date, maturity, rate type) and closes the parenthesis opened in
                        // _strAppend3.
                        _strAppend4 = "Rate_Effective_Date = '" + String.Format("{0:dd-MMM-yyyy HH:mm:ss}", Convert.ToDateTime(_strRow[0])) + "'";
                        _strAppend4 = _strAppend4 + " AND Maturity = " + _strRow[1];
                        _strAppend4 = _strAppend4 + " AND RateType = " + _strRow[3] + ")";

                        _strQuery = _strAppend3 + _strAppend4;
                        _strQuery = _strQuery + Environment.NewLine + _strAppend1 + _strAppend2;

                        _alist.Add(_strQuery);

                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The reader is closed in finally so the resource stream is released even when a
                // date fails to parse.
                sReader.Close();
                sReader.Dispose();
            }

            return _alist;

        }

        /// <summary>
        /// Same loop as the ReferenceRate builder, but each five-field line produces an IF NOT
        /// EXISTS check on date and maturity followed by an INSERT of date, maturity and rate into
        /// General.dbo.TreasuryRate. Fields 3 and 4 are read but do not appear in the statement.
        /// </summary>
        private ArrayList getTreasuryRateStatements()
        {
            //Local Variables
            ArrayList _alist = new ArrayList();
            string _strQuery = "";
            string _strData = "";
            string[] _strRow = null;

            string _strAppend1 = "\tINSERT INTO General.dbo.TreasuryRate(Rate_Date, Maturity, Rate)";
            _strAppend1 = _strAppend1 + Environment.NewLine + "\tVALUES (";
            string _strAppend2 = "";

            string _strAppend3 = "IF NOT EXISTS(SELECT * FROM General.dbo.TreasuryRate";
            _strAppend3 = _strAppend3 + Environment.NewLine + "WHERE";
            string _strAppend4 = "";


            //Read the file and build the statements
            StreamReader sReader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("TALLENEX.Wiz.APORUpdater.General_ReferenceRate.dat"));

            try
            {
                //while the file is not over, read data from it
                while (!(sReader.EndOfStream))
                {
                    _strData = sReader.ReadLine();
                    _strRow = _strData.Split("\t".ToCharArray());
                    //5 tab-separated fields are expected per line
                    if (_strRow.Length == 5)
                    {
                        // The date is formatted as in the ReferenceRate builder. Maturity and rate
                        // are inserted as raw text, so the file must hold them as valid SQL
                        // numeric literals.
                        _strAppend2 = "'" + String.Format("{0:dd-MMM-yyyy HH:mm:ss}", Convert.ToDateTime(_strRow[0])) + "'";
                        _strAppend2 = _strAppend2 + ", " + _strRow[1];
                        _strAppend2 = _strAppend2 + ", " + _strRow[2] + ")";

                        _strAppend4 = "Rate_Date = '" + String.Format("{0:dd-MMM-yyyy HH:mm:ss}", Convert.ToDateTime(_strRow[0])) + "'";
                        _strAppend4 = _strAppend4 + " AND Maturity = " + _strRow[1] + ")";

                        _strQuery = _strAppend3 + _strAppend4;
                        _strQuery = _strQuery + Environment.NewLine + _strAppend1 + _strAppend2;

                        _alist.Add(_strQuery);

                    }

                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                sReader.Close();
                sReader.Dispose();
            }

            return _alist;
        }

    }
}
