/*
 * Drives SettingsFactory.GetSettings with partial command lines. When parameters are missing and
 * /SILENT is absent, it shows frmParameters modally, and these tests fill in or cancel that dialog
 * from the timer that UiThread runs on the UI thread. The dialog entries go into the resulting
 * BaseSettings and back into the CommandLineArgs. Cancelling leaves the args unset and throws,
 * /SILENT throws without a dialog, and /WIN_AUTH with server and database needs no dialog at all.
 */
using System;
using TALLENEX.Wiz.APORUpdater;
using TALLENEX.Wiz.Common;
using Xunit;

namespace TALLENEX.Wiz.Tests
{
    /// <summary>
    /// Sharing the 'Windows' collection with UIManagerTests keeps the two classes from showing
    /// modal forms at the same time.
    /// </summary>
    [Collection("Windows")]
    public class SettingsFactoryTests
    {
        // Runs GetSettings on a UI thread; while the parameters dialog is up, 'answer' fills it in.
        private static object GetSettingsAnswering(CommandLineArgs args, Action<frmParameters> answer)
        {
            object result = null;
            Exception error = UiThread.RunAnswering("frmParameters", () => result = SettingsFactory.GetSettings(args), answer);
            // Returning the exception in place of the settings lets each test assert on whichever
            // one came back.
            return error ?? result;
        }

        [Fact]
        public void TooFewParameters_DialogEntriesMakeTheSettings()
        {
            CommandLineArgs args = new CommandLineArgs(new[] { "/DATABASE:General", "/PROC_DATABASE:Procs" });
            object settings = GetSettingsAnswering(args, form =>
            {
                // The dialog opens prefilled with the /DATABASE value from the args.
                Assert.Equal("General", form.txtDatabase.Text);
                form.txtServer.Text = "127.0.0.1,14330";
                form.txtUser.Text = "wizuser";
                form.txtPassword.Text = "secret";
                form.btnOK.PerformClick();
            });
            BaseSettings baseSettings = Assert.IsAssignableFrom<BaseSettings>(settings);
            Assert.Equal("Data Source=127.0.0.1,14330;Initial Catalog=General;User ID=wizuser;Password=secret", baseSettings.GetConnectionString());
            Assert.Equal("Procs", baseSettings.ProcDatabaseName);
            // The user typed into the dialog is written back into the args.
            Assert.Equal("wizuser", args["USER"]);
        }

        [Fact]
        public void TooFewParameters_CancelWritesNothingAndFails()
        {
            CommandLineArgs args = new CommandLineArgs(new[] { "/DATABASE:General" });
            object result = GetSettingsAnswering(args, form => { form.txtServer.Text = "x"; form.btnCancel.PerformClick(); });
            Assert.StartsWith("Connection string cannot be generated", Assert.IsType<Exception>(result).Message);
            // After Cancel, SERVER stays unset even though its text box held a value.
            Assert.Null(args["SERVER"]);
        }

        [Fact]
        public void TooFewParameters_SilentFailsWithoutDialog()
        {
            Exception ex = Assert.Throws<Exception>(() => SettingsFactory.GetSettings(new CommandLineArgs(new[] { "/SERVER:x", "/DATABASE:General", "/SILENT" })));
            Assert.StartsWith("Sufficient Parameters not provided", ex.Message);
        }

        [Fact]
        public void WindowsAuthentication_GivesIntegratedSecurity()
        {
            BaseSettings settings = SettingsFactory.GetSettings(new CommandLineArgs(new[] { "/SERVER:x", "/DATABASE:General", "/WIN_AUTH" }));
            Assert.Contains("Initial Catalog=General;integrated security=SSPI", settings.GetConnectionString());
        }
    }
}
