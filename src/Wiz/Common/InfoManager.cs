/*
 * Sends each progress or error event to both the log file and the progress window, so callers make
 * one call instead of two. ExitCode starts at 0 and ManageError sets it to -1. Nothing here sets
 * it back, so one error marks the whole run.
 */
using System;

namespace TALLENEX.Wiz.Common
{
    public class InfoManager
    {
        #region -- Static Member Variables --
        private static int intExitCode;
        #endregion
        public static int ExitCode
        {
            get { return intExitCode; }
        }
        /// <summary>
        /// The log gets the message with its stack trace; the window only adds the message as a new
        /// line under the earlier sub messages.
        /// </summary>
        public static void ManageError(Exception ex)
        {
            intExitCode = -1;
            LogManager.LogError(ex);
            UIManager.AddSubMessage(ex.Message);
        }
        public static void ManageMainChanges(string message)
        {
            LogManager.LogMessage(message);
            UIManager.SetMainMessage(message);
        }
        public static void ManageMainChanges(string message, int intminvalue, int intmaxvalue)             
        {
            LogManager.LogMessage(message);
            UIManager.ResetMainProgress(intminvalue, intmaxvalue, message);
        }

        public static void ManageMainProgress(string message, int intunit)
          {
            LogManager.LogMessage(message);
            UIManager.UpdateMainProgress(intunit, message);
        }
        public static void ManageSubChanges(string message)
        {
            LogManager.LogMessage(message);
            UIManager.ResetSubMessage(message);
        }
        public static void ManageSubChanges(string message, int intminvalue, int intmaxvalue)
        {
            LogManager.LogMessage(message);
            UIManager.ResetSubProgress(intminvalue, intmaxvalue, message);
        }
        public static void ManageSubProgress(string message, int intunit)
        {
            LogManager.LogMessage(message);
            UIManager.UpdateSubProgress(intunit, message);
        }
    }
}
