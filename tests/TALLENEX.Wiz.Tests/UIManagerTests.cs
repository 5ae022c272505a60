using System;
using System.Threading;
using System.Windows.Forms;
using TALLENEX.Wiz.Common;
using Xunit;

namespace TALLENEX.Wiz.Tests
{
    // Shares a collection with SettingsFactoryTests: a modal dialog on another thread disables every open form.
    [Collection("Windows")]
    public class UIManagerTests
    {
        [Fact]
        public void ProgressWindow_AfterTheRun_CloseCanBePressed()
        {
            bool enabled = false;
            Exception error = null;
            Thread ui = new Thread(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += delegate
                {
                    frmMessageUI form = Application.OpenForms["frmMessageUI"] as frmMessageUI;
                    if (form != null && form.Visible)
                    {
                        timer.Stop();
                        enabled = form.Enabled && form.btnClose.Enabled;
                        form.btnClose.PerformClick();
                    }
                };
                UIManager.DisplayUI = true;
                try
                {
                    UIManager.SwitchUIDisplay(true);
                    UIManager.ResetMainProgress(0, 1, "Updating Data");
                    UIManager.ResetSubProgress(0, 9, "Updating Data");
                    UIManager.UpdateSubProgress(1, "Step done");
                    UIManager.UpdateMainProgress(1, "Update operation completed successfully");
                    timer.Start();
                    UIManager.WaitInUserUI();
                }
                catch (Exception ex) { error = ex; }
                finally { UIManager.DisplayUI = false; timer.Dispose(); }
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(60000), "WaitInUserUI did not return");
            Assert.Null(error);
            Assert.True(enabled, "the window or its Close button was disabled");
        }
    }
}
