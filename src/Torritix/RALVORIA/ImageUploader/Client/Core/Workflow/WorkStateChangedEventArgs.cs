using System;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Workflow
{
    public class WorkStateChangedEventArgs : EventArgs
    {
        public WorkStateChangedEventArgs(WorkState state)
        {
            State = state;
        }

        /// <summary>
        /// Set once in the constructor; an alias arrives as its target value.
        /// </summary>
        public WorkState State { get; private set; }
    }
}
