// Stands in for MessageManager, the host program's message box library: ErrorManagerBox shows an
// error under its message code, NormalManagerBox a plain prompt; both as standard message boxes.
using System;
using System.Windows.Forms;

namespace MessageManager
{
    public enum NormalManagerButtons
    {
        Yes
    }

    public static class ErrorManagerBox
    {
        public static DialogResult Show(string messageCode, Exception ex)
        {
            return MessageBox.Show(string.Format("[{0}] {1}", messageCode, ex.Message), messageCode, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    public static class NormalManagerBox
    {
        // Yes is the single answer button, shown as OK.
        public static DialogResult Show(string caption, string text, NormalManagerButtons buttons)
        {
            return MessageBox.Show(text, caption, MessageBoxButtons.OK);
        }
    }
}
