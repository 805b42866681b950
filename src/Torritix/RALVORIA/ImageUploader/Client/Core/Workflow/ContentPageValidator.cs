using System.ComponentModel;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Workflow
{
    /// <summary>
    /// A page that reports a field error (IDataErrorInfo) cannot move on.
    /// </summary>
    public class ContentPageValidator : IContentPageValidator
    {
        public bool Validate(IContentPage page)
        {
            var errorInfo = page as IDataErrorInfo;
            return errorInfo == null || string.IsNullOrEmpty(errorInfo.Error);
        }
    }
}
