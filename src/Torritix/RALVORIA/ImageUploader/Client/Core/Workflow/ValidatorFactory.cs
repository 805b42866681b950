using System;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Workflow
{
    /// <summary>
    /// Creates the validator of a wizard page.
    /// </summary>
    public class ValidatorFactory : IValidatorFactory
    {
        public IContentPageValidator Create(Type validatorType)
        {
            return (IContentPageValidator)Activator.CreateInstance(validatorType);
        }
    }
}
