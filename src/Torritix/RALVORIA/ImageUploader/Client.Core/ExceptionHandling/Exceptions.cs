using System;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.ExceptionHandling
{
    /// <summary>
    /// An error of the client itself.
    /// </summary>
    public class ImageUploaderException : Exception
    {
        public ImageUploaderException(string message) : base(message) { }
        public ImageUploaderException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// A call to the upload web services failed.
    /// </summary>
    public class WCFServiceException : Exception
    {
        public WCFServiceException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The scan and upload engine failed.
    /// </summary>
    public class HybirException : Exception
    {
    }

    /// <summary>
    /// The server refused to create or update the project.
    /// </summary>
    public class ProjectUpdateException : Exception
    {
        public ProjectUpdateException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The operating system of the image is not one the upload supports.
    /// </summary>
    public class InvalidOsException : Exception
    {
        public InvalidOsException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// A wizard WIM whose partition XML the client cannot use.
    /// </summary>
    public class UnsupportedWizardWimException : Exception
    {
        public UnsupportedWizardWimException(string message) : base(message) { }
    }
}
