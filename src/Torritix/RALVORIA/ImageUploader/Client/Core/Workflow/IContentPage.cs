namespace Torritix.RALVORIA.ImageUploader.Client.Core.Workflow
{
    /// <summary>
    /// A wizard page as the workflow sees it.
    /// </summary>
    public interface IContentPage
    {
        bool RequiresDisplay { get; }
        bool RequiresWork { get; }
        bool CanMoveBack { get; }
        bool Initialize();
    }
}
