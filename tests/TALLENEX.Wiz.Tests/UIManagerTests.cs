/*
 * Runs UIManager's progress sequence on a UI thread until WaitInUserUI shows frmMessageUI as a
 * modal dialog. The timer callback then checks that the window and its Close button are enabled
 * and presses Close. DisplayUI is a static flag, so it is reset in finally for the tests that
 * follow.
 */
using System;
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
            // 'enabled' is written on the UI thread and read only after RunAnswering has joined
            // that thread.
            Exception error = UiThread.RunAnswering<frmMessageUI>("frmMessageUI", () =>
            {
                UIManager.DisplayUI = true;
                try
                {
                    UIManager.SwitchUIDisplay(true);
                    UIManager.ResetMainProgress(0, 1, "Updating Data");
                    UIManager.ResetSubProgress(0, 9, "Updating Data");
                    UIManager.UpdateSubProgress(1, "Step done");
                    UIManager.UpdateMainProgress(1, "Update operation completed successfully");
                    // WaitInUserUI holds the thread until the window is closed, which is why the
                    // answer callback can find the window modal and press Close.
                    UIManager.WaitInUserUI();
                }
                finally { UIManager.DisplayUI = false; }
            }, form =>
            {
                enabled = form.Enabled && form.btnClose.Enabled;
                form.btnClose.PerformClick();
            });
            Assert.Null(error);
            Assert.True(enabled, "the window or its Close button was disabled");
        }
    }
}
