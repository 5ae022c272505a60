/*
 * Checks LogManager's static file target and its line format: an empty LogFileLoc keeps the path
 * set before it, and each message or error is appended as a timestamped line with a tab before the
 * colon.
 */
using System;
using System.IO;
using TALLENEX.Wiz.Common;
using Xunit;

namespace TALLENEX.Wiz.Tests
{
    public class LogManagerTests
    {
        [Fact]
        public void LogsToTheFileLastNamed_WithTimeAndErrorMarks()
        {
            string log = Path.GetTempFileName();
            LogManager.LogFileLoc = log;
            // An empty value leaves the previously set path in place instead of clearing it.
            LogManager.LogFileLoc = "";
            Assert.Equal(log, LogManager.LogFileLoc);

            LogManager.LogMessage("first");
            LogManager.LogError(new Exception("broken"));
            string[] lines = File.ReadAllLines(log);
            Assert.Matches(@"^\d\d-\d\d-\d{4} \d\d:\d\d:\d\d\.\d{3}\t: first$", lines[0]);
            Assert.EndsWith("\t: [ERROR!] broken", lines[1]);
            // Logging an exception also writes a last line that ends with the error mark.
            Assert.EndsWith(" [ERROR!]", lines[lines.Length - 1]);
        }
    }
}
