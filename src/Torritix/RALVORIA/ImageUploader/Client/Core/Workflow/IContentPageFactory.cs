using System;
using System.Windows.Controls;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Workflow
{
    public interface IContentPageFactory
    {
        /// <summary>
        /// With PageContentFactory, pageType must be a UserControl with a public parameterless
        /// constructor.
        /// </summary>
        UserControl Create(Type pageType);
    }
}
