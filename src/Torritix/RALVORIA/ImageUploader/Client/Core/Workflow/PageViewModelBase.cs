using System;
using Torritix.RALVORIA.ImageUploader.Client.Core.Models;
using Torritix.RALVORIA.ImageUploader.Client.ViewModels;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Workflow
{
    /// <summary>
    /// Base of every wizard page view model. WorkflowViewModel hands it the shared ProjectData,
    /// calls the lifecycle methods and listens to WorkCompleted and ButtonState.
    /// </summary>
    public class PageViewModelBase : BaseViewModel, IContentPage
    {
        #region Properties

        public ProjectData ProjectData { get; set; }

        public virtual bool CanMoveBack { get; set; }

        public virtual bool RequiresDisplay
        {
            get { return true; }
        }

        public virtual bool RequiresWork
        {
            get { return false; }
        }

        /// <summary>
        /// Asked when Next is pressed; false keeps the page.
        /// </summary>
        public virtual bool ValidateMoveNext
        {
            get { return true; }
        }

        /// <summary>
        /// Empty keeps the workflow's default text.
        /// </summary>
        public virtual string NextButtonText
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Text of the extra button; empty hides it.
        /// </summary>
        public virtual string RequiresExtraButton
        {
            get { return string.Empty; }
        }

        public bool ExtraButtonVisibility
        {
            get { return !string.IsNullOrEmpty(RequiresExtraButton); }
        }

        #endregion

        #region Lifecycle

        public virtual bool Initialize()
        {
            return true;
        }

        public virtual void Activate()
        {
        }

        public virtual void Deactivate()
        {
        }

        public virtual void Reset()
        {
        }

        public virtual void ExtraButtonHit()
        {
        }

        #endregion

        #region Events

        public event EventHandler<WorkStateChangedEventArgs> WorkCompleted;

        public event EventHandler<ButtonStateEventArgs> ButtonState;

        protected void OnWorkCompleted(WorkState state)
        {
            var handler = WorkCompleted;
            if (handler != null)
            {
                handler(this, new WorkStateChangedEventArgs(state));
            }
        }

        protected void ChangeButtonState(WorkFlowButton button, bool enabled)
        {
            var handler = ButtonState;
            if (handler != null)
            {
                handler(this, new ButtonStateEventArgs(button, enabled));
            }
        }

        #endregion
    }
}
