using System;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Workflow
{
    public class ButtonStateEventArgs : EventArgs
    {
        public ButtonStateEventArgs(WorkFlowButton button, bool enabled)
        {
            Button = button;
            Enabled = enabled;
        }

        public WorkFlowButton Button { get; private set; }

        public bool Enabled { get; private set; }
    }
}
