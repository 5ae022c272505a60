using System;
using System.Drawing;
using System.Windows.Forms;

namespace TALLENEX.Wiz.Common
{
    /// <summary>
    /// Progress window driven by UIManager: main message and progress, sub progress with the
    /// list of sub messages, and a Close button that UIManager enables when the run is over.
    /// </summary>
    public class frmMessageUI : Form
    {
        internal Label lblMainMessage;
        internal ProgressBar pbMain;
        internal ProgressBar pbSub;
        internal TextBox txtSubMessage;
        internal Button btnClose;

        public frmMessageUI()
        {
            Name = "frmMessageUI";
            Text = "TALLENEX Wiz Auto Updater";
            ClientSize = new Size(480, 300);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            lblMainMessage = new Label { Name = "lblMainMessage", Location = new Point(12, 12), Size = new Size(456, 20) };
            pbMain = new ProgressBar { Name = "pbMain", Location = new Point(12, 36), Size = new Size(456, 20) };
            pbSub = new ProgressBar { Name = "pbSub", Location = new Point(12, 64), Size = new Size(456, 20) };
            txtSubMessage = new TextBox { Name = "txtSubMessage", Location = new Point(12, 92), Size = new Size(456, 160), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            btnClose = new Button { Name = "btnClose", Text = "Close", Location = new Point(393, 264), Size = new Size(75, 25) };
            btnClose.Click += delegate { Close(); };
            // Mono leaves a form that was shown and hidden disabled in a later ShowDialog: enable it when it shows.
            VisibleChanged += delegate { if (Visible) Enabled = true; };

            Controls.AddRange(new Control[] { lblMainMessage, pbMain, pbSub, txtSubMessage, btnClose });
        }

        public void SetMainMessage(string message)
        {
            lblMainMessage.Text = message;
        }

        public void SetSubMessage(string message)
        {
            txtSubMessage.Text = message;
            txtSubMessage.SelectionStart = txtSubMessage.TextLength;
            txtSubMessage.ScrollToCaret();
        }

        public void ResetMainProgress(int minvalue, int maxvalue)
        {
            ResetProgress(pbMain, minvalue, maxvalue);
        }

        public void ResetSubProgress(int minvalue, int maxvalue)
        {
            ResetProgress(pbSub, minvalue, maxvalue);
        }

        public void UpdateMainProgress(int unit)
        {
            MoveProgress(pbMain, unit);
        }

        public void UpdateSubProgress(int unit)
        {
            MoveProgress(pbSub, unit);
        }

        private static void ResetProgress(ProgressBar bar, int minvalue, int maxvalue)
        {
            bar.Minimum = minvalue;
            bar.Maximum = maxvalue;
            bar.Value = minvalue;
        }

        private static void MoveProgress(ProgressBar bar, int unit)
        {
            bar.Value = Math.Min(bar.Maximum, bar.Value + unit);
        }
    }
}
