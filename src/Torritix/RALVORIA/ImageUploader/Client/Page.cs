using System;
using System.Windows.Controls;
using Torritix.RALVORIA.ImageUploader.Client.Core.Workflow;

namespace Torritix.RALVORIA.ImageUploader.Client
{
    /// <summary>
    /// One wizard step: the types WorkflowViewModel creates for it and, once loaded, its view,
    /// view model and validator.
    /// </summary>
    public class Page
    {
        public Page(Type pageType, Type viewModelType, bool canMoveBack)
        {
            PageType = pageType;
            ViewModelType = viewModelType;
            ValidatorType = typeof(ContentPageValidator);
            CanMoveBack = canMoveBack;
        }

        public Type PageType { get; private set; }

        public Type ViewModelType { get; private set; }

        public Type ValidatorType { get; private set; }

        public bool CanMoveBack { get; private set; }

        public UserControl PageContent { get; set; }

        public IContentPage ContentPage { get; set; }

        public IContentPageValidator Validator { get; set; }
    }
}
