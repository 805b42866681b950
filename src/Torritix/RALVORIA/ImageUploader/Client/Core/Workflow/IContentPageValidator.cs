namespace Torritix.RALVORIA.ImageUploader.Client.Core.Workflow
{
    /// <summary>
    /// Page sets ContentPageValidator as the validator type of every step.
    /// </summary>
    public interface IContentPageValidator
    {
        bool Validate(IContentPage page);
    }
}
