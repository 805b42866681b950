using System;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Workflow
{
    public interface IPageViewModelFactory
    {
        /// <summary>
        /// Returns object, so callers cast; PageViewModelFactory needs a public parameterless
        /// constructor.
        /// </summary>
        object Create(Type viewModelType);
    }
}
