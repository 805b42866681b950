namespace Torritix.RALVORIA.ImageUploader.Services.Core.Model
{
    /// <summary>
    /// Where a project comes from: an SI number (GPT) or a CTM component.
    /// </summary>
    public enum ProjectSourceTypeID
    {
        SIProject,
        Ctm
    }
}
