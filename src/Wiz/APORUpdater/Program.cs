/*
 * Runs a command-line update: it checks every parameter name, either prints help and exits or sets
 * up logging and builds an UpdateController from the parsed arguments. ProcessUpdate performs the
 * work, and a success message is reported only when it returns true. Every exception, including a
 * rejected parameter, is passed to InfoManager.ManageError. Unless help was requested, the process
 * ends with InfoManager.ExitCode on both the success and failure paths.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using TALLENEX.Wiz.Common;

namespace TALLENEX.Wiz.APORUpdater
{
    /// <summary>
    /// Holds only the entry point and keeps no state of its own; all shared state lives in
    /// LogManager, InfoManager and UIManager.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Runs the main thread as a single-threaded apartment, which Windows Forms components need
        /// when they are used on that thread.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // One try block covers validation, setup and the update, so any failure goes through
            // the same reporting and exit-code path below.
            try
            {
                // Builds the argument collection from the raw args; the loop below checks only the
                // names it exposes through Keys, not their values.
                CommandLineArgs objCommandLineArgs = new CommandLineArgs(args);

                //Parse the parameters passed and validate parameters
                foreach (string sKey in objCommandLineArgs.Keys)
                {
                    // Names are upper-cased before matching, so /server and /Server pass this
                    // check the same as /SERVER. Keys are checked in enumeration order, so an
                    // unknown key that comes before HELP throws before help can print.
                    switch(sKey.ToUpper())
                    {
                        // Each recognised parameter falls through to this break with no check on
                        // its value; values are read later by the code that uses them.
                        case "SERVER":
                        case "DATABASE":
                        case "PROC_DATABASE":
                        case "USER":
                        case "PWD":
                        case "ENCRYPTED":
                        case "WIN_AUTH":
                        case "LOG_FILE":
                        case "TIMEOUT":
                        case "SILENT":
                            break;
                        // HELP is handled inside the loop, so it stops processing at once, before
                        // the log location or any default is set.
                        case "HELP":
                            {
                                // The help text is built by string concatenation, with two line
                                // breaks after each parameter's block to separate the blocks in
                                // the console output.
                                string sMsg = "Command line parameters for TALLENEX.Wiz.AutoUpdater.exe: " + Environment.NewLine;
                                sMsg += "   /SERVER:{Server Name} /DATABASE:{Database Name} /PROC_DATABASE:{Database Name} /WIN_AUTH:[YES|NO] /USER:{User Name} " + 
                                        "/PWD:{User Password} /ENCRYPTED:[YES|NO] /LOG_FILE:{Log File Location} /TIMEOUT:{Operation Timeout} /SILENT:[Yes|No] /HELP" + Environment.NewLine + Environment.NewLine;
                                sMsg += "/SERVER: SQL Server Name where the EXE will connect to. " + Environment.NewLine + "Examples:" + Environment.NewLine;
                                sMsg += "   /SERVER:sqlhost.example\\sqlexpress,2301 - SQL server name with custom sql server instance and custom port number" + Environment.NewLine;
                                sMsg += "   /SERVER:sqlhost.example\\sqlexpress - SQL server name with sql server instance and default port number" + Environment.NewLine;
                                sMsg += "   /SERVER:sqlhost.example - SQL server name with default sql server instance and default port number" + Environment.NewLine;
                                sMsg += "NOTES: For CRA Wiz Application, this need to be the SQL Server where General database is resided." + Environment.NewLine;
                                sMsg += "   For Other Applications, this need to be the SQL Server where the database that hosts the ReferenceRate table is resided." + Environment.NewLine;
                                sMsg += "   If this parameter is missing then it will use 'localhost' as server name." + Environment.NewLine + Environment.NewLine;
                                sMsg += "/DATABASE: Database Name that hosts the ReferenceRate table. " + Environment.NewLine + "Examples:" + Environment.NewLine;
                                sMsg += "   /DATABASE:General" + Environment.NewLine;
                                sMsg += "NOTES: For CRA Wiz Application, this parameter has no impact as database name is General by default." + Environment.NewLine;
                                sMsg += "   For Other Applications, this parameter is needed to be passed. If not passed, then it will use 'General' as database name." + Environment.NewLine + Environment.NewLine;
                                sMsg += "/PROC_DATABASE: Database Name that contains the Stored Procedures. " + Environment.NewLine + "Examples:" + Environment.NewLine;
                                sMsg += "   /PROC_DATABASE:Procedures" + Environment.NewLine;
                                sMsg += "NOTES: For CRA Wiz Application, this parameter has no impact as database name is Procedures by default." + Environment.NewLine;
                                sMsg += "   For Other Applications, this parameter is needed to be passed. If not passed, then it will use 'Procedures' as database name." + Environment.NewLine + Environment.NewLine;
                                sMsg += "/WIN_AUTH: Flag whether to use windows authentication for SQL Server connection. " + Environment.NewLine + "Examples:" + Environment.NewLine;
                                sMsg += "   /WIN_AUTH:YES - EXE will use windows authentication" + Environment.NewLine;
                                sMsg += "   /WIN_AUTH:NO - EXE will use SQL authentication" + Environment.NewLine;
                                sMsg += "   /WIN_AUTH - EXE will use windows authentication" + Environment.NewLine;
                                sMsg += "NOTES: For CRA Wiz Application, this parameter has no impact as login credentials are handled from CRA Wiz specific settings." + Environment.NewLine;
                                sMsg += "   For Other Applications, this parameter is needed to be passed. If not passed, then it will use SQL authentication for connectivity." + Environment.NewLine + Environment.NewLine;
                                sMsg += "/USER: User Name to be used for SQL Server connection. " + Environment.NewLine;
                                sMsg += "NOTES: For CRA Wiz Application, this parameter has no impact as login credentials are handled from CRA Wiz specific settings." + Environment.NewLine;
                                sMsg += "   Also when Windows Authentication is being used, this parameter has no impact as same windows user credential will be used for SQL Server connection." + Environment.NewLine;
                                sMsg += "   For Other scenarios, this parameter is needed to be passed. If not passed, then EXE will raise an error." + Environment.NewLine + Environment.NewLine;
                                sMsg += "/PWD: User Password to be used for SQL Server connection. " + Environment.NewLine;
                                sMsg += "NOTES: For CRA Wiz Application, this parameter has no impact as login credentials are handled from CRA Wiz specific settings." + Environment.NewLine;
                                sMsg += "   Also when Windows Authentication is being used, this parameter has no impact as same windows user credential will be used for SQL Server connection." + Environment.NewLine;
                                sMsg += "   For Other scenarios, this parameter is needed to be passed. If not passed, then EXE will raise an error." + Environment.NewLine + Environment.NewLine;
                                sMsg += "/ENCRYPTED: Flag whether passed password is encrypted or not. " + Environment.NewLine + "Examples:" + Environment.NewLine;
                                sMsg += "   /ENCRYPTED:YES - Password is encrypted" + Environment.NewLine;
                                sMsg += "   /ENCRYPTED:NO - Password is not encrypted" + Environment.NewLine;
                                sMsg += "   /ENCRYPTED - Password is encrypted" + Environment.NewLine;
                                sMsg += "NOTES: For CRA Wiz Application, this parameter has no impact as login credentials are handled from CRA Wiz specific settings." + Environment.NewLine;
                                sMsg += "   Also when Windows Authentication is being used, this parameter has no impact as same windows user credential will be used for SQL Server connection." + Environment.NewLine;
                                sMsg += "   For Other scenarios, this parameter is needed to be passed. If not passed, then it will assume that the password is not encrypted." + Environment.NewLine + Environment.NewLine;
                                sMsg += "/LOG_FILE: Location for the Log File. " + Environment.NewLine;
                                sMsg += "NOTES: If this parameter is not provided then 'Log.txt' will be used as default log file which will be saved in app path." + Environment.NewLine + Environment.NewLine;
                                sMsg += "/TIMEOUT: Operation Time Out in Minutes. " + Environment.NewLine + "Examples:" + Environment.NewLine;
                                sMsg += "   /TIMEOUT:10 - Operation Time Out is Ten Minutes" + Environment.NewLine;
                                sMsg += "   /TIMEOUT:0 - Infinite Operation Time Out" + Environment.NewLine;
                                sMsg += "NOTES: For CRA Wiz Application, this parameter has no impact as EXE will use CRA Wiz specific settings." + Environment.NewLine;
                                sMsg += "   For Other Applications, this parameter is needed to be passed. If not passed, then EXE will use 0 as time out." + Environment.NewLine + Environment.NewLine;
                                sMsg += "/SILENT: Flag on whether the application will run in silent mode or not. " + Environment.NewLine + "Examples:" + Environment.NewLine;
                                sMsg += "   /SILENT:YES - EXE will run in silent mode" + Environment.NewLine;
                                sMsg += "   /SILENT:NO - EXE will run in non-silent mode" + Environment.NewLine;
                                sMsg += "   /SILENT - EXE will run silent mode" + Environment.NewLine;
                                sMsg += "NOTES: If this parameter is missing, then EXE will run in non-silent mode." + Environment.NewLine + Environment.NewLine;
                                // Writes the help text to standard output, not through UIManager
                                // or InfoManager, so the text does not depend on their state.
                                Console.WriteLine(sMsg);
                                // Exits with -1 straight away, so neither the catch block nor the
                                // final Exit below runs, and the caller sees -1 rather than
                                // InfoManager.ExitCode.
                                Environment.Exit(-1);
                                return;
                            }
                        // Any name not listed above lands here, including a misspelled but
                        // otherwise valid name such as TIME_OUT.
                        default:
                            // The thrown exception is caught below. Because LOG_FILE has not been
                            // applied yet, this error is reported before LogManager.LogFileLoc is
                            // set from the arguments.
                            throw new Exception("Invalid Parameter passed: '" + sKey + "'. Please run with /HELP for correct parameters list.");
                    }
                }

                //Log File Location
                LogManager.LogFileLoc = objCommandLineArgs["LOG_FILE", ""];

                //Validate Proc Database
                if (objCommandLineArgs["PROC_DATABASE",""] == "")
                    objCommandLineArgs["PROC_DATABASE"] = "Procedures";

                //Create Update Controller
                UpdateController objUpdateController = new UpdateController(objCommandLineArgs);

                //Validate and Import Update
                if (objUpdateController.ProcessUpdate())
                {
                    // Reached only when ProcessUpdate returns true. When it returns false, no
                    // message is produced here and the exit code is whatever InfoManager already
                    // holds.
                    InfoManager.ManageMainChanges("Update operation completed successfully");
                }

                //keep console alive
                if (UIManager.DisplayUI)
                    UIManager.WaitInUserUI();
            }
            catch (Exception exMain)
            {
                // Every failure ends here, whether it is a bad parameter or an error thrown by the
                // update itself. ManageError sets InfoManager.ExitCode, which ends the process below.
                InfoManager.ManageError(exMain);

                //keep console alive
                if (UIManager.DisplayUI)
                    UIManager.WaitInUserUI();

            }
            // Both the success path and the catch path end here. An exception that ProcessUpdate
            // lets escape therefore exits with the code ManageError set, not with a fixed value.
            Environment.Exit(InfoManager.ExitCode);
        }
    }
}
