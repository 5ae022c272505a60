/*
 * Runs the built executable with /HELP and with an unknown switch, and checks the console output,
 * the Log.txt contents and the -1 exit code.
 */
using Xunit;

namespace TALLENEX.Wiz.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void Help_PrintsParameterListAndEndsWithMinusOne()
        {
            Updater run = Updater.Run("/HELP");
            Assert.Contains("Command line parameters for TALLENEX.Wiz.AutoUpdater.exe", run.Output);
            Assert.Contains("/SILENT: Flag on whether", run.Output);
            Assert.Equal(-1, run.ExitCode);
            // Help writes no log file, so Updater reports an empty string.
            Assert.Equal("", run.Log);
        }

        [Fact]
        public void UnknownParameter_IsLoggedAndEndsWithMinusOne()
        {
            Updater run = Updater.Run("/BOGUS", "/SILENT");
            Assert.Contains("[ERROR!] Invalid Parameter passed: 'BOGUS'", run.Log);
            // An invalid switch stops the run before any update step is logged.
            Assert.DoesNotContain("Updating Data", run.Log);
            Assert.Equal(-1, run.ExitCode);
        }
    }
}
