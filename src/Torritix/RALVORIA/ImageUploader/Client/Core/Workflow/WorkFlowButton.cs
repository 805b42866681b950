namespace Torritix.RALVORIA.ImageUploader.Client.Core.Workflow
{
    /// <summary>
    /// The workflow buttons a page can enable or disable.
    /// </summary>
    public enum WorkFlowButton
    {
        Back,
        Next,
        Cancel,
        extra,
        Refresh
    }
}
