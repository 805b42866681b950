using System;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Workflow
{
    /// <summary>
    /// Creates the view model of a wizard page.
    /// </summary>
    public class PageViewModelFactory : IPageViewModelFactory
    {
        public object Create(Type viewModelType)
        {
            return Activator.CreateInstance(viewModelType);
        }
    }
}
