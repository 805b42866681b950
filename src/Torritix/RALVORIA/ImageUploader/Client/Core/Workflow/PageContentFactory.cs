using System;
using System.Windows.Controls;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Workflow
{
    /// <summary>
    /// Creates the view of a wizard page.
    /// </summary>
    public class PageContentFactory : IContentPageFactory
    {
        public UserControl Create(Type pageType)
        {
            return (UserControl)Activator.CreateInstance(pageType);
        }
    }
}
