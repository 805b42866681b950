using System;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Workflow
{
    public interface IValidatorFactory
    {
        /// <summary>
        /// With ValidatorFactory, a type not implementing IContentPageValidator throws
        /// InvalidCastException.
        /// </summary>
        IContentPageValidator Create(Type validatorType);
    }
}
