// Stands in for DevExpress.XtraEditors.PanelControl (DevExpress WinForms, commercial):
// a plain Panel with the members the FileTransfer dialogs' designers set.
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles
    {
        NoBorder
    }
}

namespace DevExpress.XtraEditors
{
    public class PanelControl : Panel, ISupportInitialize
    {
        private Controls.BorderStyles borderStyle;

        // Only NoBorder is used, which is the plain panel's own look.
        public new Controls.BorderStyles BorderStyle
        {
            get { return borderStyle; }
            set
            {
                borderStyle = value;
                base.BorderStyle = System.Windows.Forms.BorderStyle.None;
            }
        }

        public void BeginInit()
        {
            SuspendLayout();
        }

        public void EndInit()
        {
            ResumeLayout(false);
        }
    }
}
