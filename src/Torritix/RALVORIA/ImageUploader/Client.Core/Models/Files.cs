using System;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.Models
{
    /// <summary>
    /// A file the user picked for upload.
    /// </summary>
    public class ProjectSourceFile
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public long FileSize { get; set; }
    }

    /// <summary>
    /// A text file read from the image (partition XML, system summary) that goes with the project.
    /// </summary>
    public class ProjectInfoFile
    {
        public string FileName { get; set; }
        public string Content { get; set; }
        public Guid ProjectGuid { get; set; }
    }
}
