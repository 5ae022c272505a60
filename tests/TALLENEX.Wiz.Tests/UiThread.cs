using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace TALLENEX.Wiz.Tests
{
    internal static class UiThread
    {
        // Runs 'work' on a UI thread; once the form named 'formName' is up as a modal dialog, 'answer' is called on it.
        // Returns what 'work' threw, or null.
        public static Exception RunAnswering<T>(string formName, Action work, Action<T> answer) where T : Form
        {
            Exception error = null;
            Thread ui = new Thread(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += delegate
                {
                    T form = Application.OpenForms[formName] as T;
                    if (form != null && form.Visible && form.Modal)
                    {
                        timer.Stop();
                        answer(form);
                    }
                };
                timer.Start();
                try { work(); }
                catch (Exception ex) { error = ex; }
                timer.Dispose();
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(ui.Join(60000), formName + " did not close");
            return error;
        }
    }
}
