/*
 * Extension helpers. Refresh queues a no-op on the element's dispatcher at Render priority, and
 * GetDisplayString maps an ImageType to its localized display text.
 */
using System;
using System.Windows;

namespace Torritix.RALVORIA.ImageUploader.Client.Helpers
{
    public static class ExtensionMethods
    {
        #region Methods

        public static void Refresh(this UIElement uiElement)
        {
            // Invoke is synchronous and only runs the no-op once the dispatcher reaches it at
            // Render priority. Pending work queued at that priority or above, such as rendering,
            // gets done before the caller continues.
            uiElement.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
        }

        public static string GetDisplayString(this ImageType imageType)
        {
            switch (imageType)
            {
                case ImageType.WIM:
                    return Properties.Resources.ImageType_WIM_Display;
                case ImageType.SWM:
                    return Properties.Resources.ImageType_SWM_Display;
                case ImageType.GHO:
                    return Properties.Resources.ImageType_GHO_Display;
                case ImageType.Disk:
                    return Properties.Resources.ImageType_Disk_Display;
                case ImageType.WizardWim:
                    return Properties.Resources.ImageType_WizardWim_Display;
                default:
                    // Any ImageType without a case here falls back to its enum name, without
                    // localization.
                    return imageType.ToString();
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Shared no-op used as the work item that Refresh waits on.
        /// </summary>
        private static Action EmptyDelegate = delegate () { };

        #endregion
    }
}
