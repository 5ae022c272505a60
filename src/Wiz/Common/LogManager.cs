/*
 * Appends timestamped lines to a text file, by default Log.txt in the current working directory,
 * and falls back to the temp folder when that file can't be written.
 */
using System;
using System.Diagnostics;
using System.IO;


namespace TALLENEX.Wiz.Common
{
    public class LogManager
    {
        #region -- Static Member Variables --
        /// <summary>
        /// Switched to the temp-folder path after the first failed write, so later writes go
        /// straight there.
        /// </summary>
        static string strLogFileLoc = "Log.txt";
        #endregion
        #region -- Public Properties --
        public static string LogFileLoc
        {
            get
            {
                return strLogFileLoc;
            }
            set
            {
                // A null or empty value is ignored and the previous path kept.
                if (!string.IsNullOrEmpty(value))
                {
                    strLogFileLoc = value;
                }
            }
        }
        #endregion
        #region -- Public Methods --
        public static void LogMessage(string message)
        {
            try
            {
                // To create the log file if it doesn't exist.
                using (StreamWriter sw = File.AppendText(strLogFileLoc))
                {
                    // Each line holds month-day-year, 24-hour time with milliseconds, a tab and a
                    // colon, then the message.
                    sw.WriteLine(string.Format("{0:MM-dd-yyyy HH:mm:ss.fff}", DateTime.Now) + "\t: " + message);
                    sw.Close();
                }
            }
            catch (Exception)
            {
                // If it fails, the user might not have permissions, so write the file to the temp directory.
                if (strLogFileLoc == "Log.txt")
                {
                    strLogFileLoc = Path.Combine(Path.GetTempPath(), "Log.txt");
                    LogMessage(message);
                }
            }
        }
       
        public static void LogError(Exception ex)
        {
            LogMessage("[ERROR!] " + ex.Message + Environment.NewLine + ex.StackTrace + " [ERROR!]");
        }
        #endregion
    }
}
