/*
 * Drives one progress window shared by the whole process: main and sub messages, two progress
 * bars, and a modal wait at the end. The form is created when the class is first used and is
 * updated whether or not it is shown; DisplayUI only controls whether it is shown.
 * Application.DoEvents is pumped after updates so the window repaints while the work runs on the
 * UI thread.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace TALLENEX.Wiz.Common
{
    class UIManager
    {
        #region -- Static Member Variables --
        private static bool blnShowUI = false;
        private static frmMessageUI objUI = new frmMessageUI();
        /// <summary>
        /// Holds the sub message lines added since the last reset; the window shows them all joined
        /// by newlines.
        /// </summary>
        private static ArrayList strSubMessages = new ArrayList();
        #endregion


        public static bool DisplayUI
        {
            set { blnShowUI = value; }
            get { return blnShowUI; }
        }

        /// <summary>
        /// Shows the window without blocking, with its close button disabled, only when both vShow
        /// and DisplayUI are true; otherwise it hides it.
        /// </summary>
        public static void SwitchUIDisplay(bool vShow)
        {
            if (vShow && blnShowUI)
            {
                if (!objUI.Visible)
                {
                    objUI.btnClose.Enabled = false;
                    objUI.Show();
                }
            }
            else
            {
                if (objUI.Visible)
                {
                    objUI.Hide();
                }
            }
        }


        /// <summary>
        /// Blocks until the user closes the window. The visible copy is hidden first, because
        /// ShowDialog can't be called on a visible form, then it reopens modally with close
        /// enabled. Does nothing when DisplayUI is false.
        /// </summary>
        public static void WaitInUserUI()
        {
            if (blnShowUI)
            {
                if (objUI.Visible)
                {
                    objUI.Hide();
                }
                objUI.btnClose.Enabled = true;
                objUI.ShowDialog();
            }
        }

        /// <summary>
        /// Rebuilds the full text each time, so after "a" and "b" the window shows a, a newline,
        /// then b. A null message throws at Trim.
        /// </summary>
        public static void CreateAndSetSubMessage(string message)
        {
            strSubMessages.Add(message.Trim());
            string l_sMessage = (string)strSubMessages[0];
            for (int i = 1; i < strSubMessages.Count; i++)
            {
                l_sMessage = l_sMessage + Environment.NewLine + (string)strSubMessages[i];
            }
            objUI.SetSubMessage(l_sMessage);
        }

       public static void SetMainMessage(string message)
        {
            objUI.SetMainMessage(message);
            System.Windows.Forms.Application.DoEvents();
        }

        public static void ResetSubMessage(string message)
        {
            strSubMessages.Clear();
            CreateAndSetSubMessage(message);
            System.Windows.Forms.Application.DoEvents();
        }
        public static void AddSubMessage(string message)
        {
            CreateAndSetSubMessage(message);
            System.Windows.Forms.Application.DoEvents();
        }

        public static void ResetMainProgress(int minvalue, int maxvalue)
        {
            objUI.ResetMainProgress(minvalue, maxvalue);
            System.Windows.Forms.Application.DoEvents();
        }
        public static void ResetMainProgress(int minvalue, int maxvalue, string message)
        {
            objUI.ResetMainProgress(minvalue, maxvalue);
            objUI.SetMainMessage(message);
            System.Windows.Forms.Application.DoEvents();
        }
        public static void ResetSubProgress(int minvalue, int maxvalue)
        {
            objUI.ResetSubProgress(minvalue, maxvalue);
            System.Windows.Forms.Application.DoEvents();
        }
        /// <summary>
        /// Has no DoEvents of its own, because ResetSubMessage pumps them; UpdateSubProgress with a
        /// message relies on AddSubMessage the same way.
        /// </summary>
        public static void ResetSubProgress(int minvalue, int maxvalue, string message)
        {
            objUI.ResetSubProgress(minvalue, maxvalue);
            ResetSubMessage(message);
        }

        public static void UpdateMainProgress(int unit)
        {
            objUI.UpdateMainProgress(unit);
            System.Windows.Forms.Application.DoEvents();
        }

        public static void UpdateMainProgress(int unit, string message)
        {
            objUI.UpdateMainProgress(unit);
            objUI.SetMainMessage(message);
            System.Windows.Forms.Application.DoEvents();
        }

        public static void UpdateSubProgress(int unit)
        {
            objUI.UpdateSubProgress(unit);
            System.Windows.Forms.Application.DoEvents();
        }

        public static void UpdateSubProgress(int unit, string message)
        {
            objUI.UpdateSubProgress(unit);
            AddSubMessage(message);
        }
    }
}
