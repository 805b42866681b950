namespace Torritix.RALVORIA.ImageUploader.Hybir
{
    /// <summary>
    /// A file the engine leaves out of a disk upload: File in the folder Path ("\" is the root).
    /// </summary>
    public class HybirExclusion
    {
        public string Path { get; set; }

        public string File { get; set; }
    }
}
