using System;

namespace Torritix.RALVORIA.ImageUploader.Library.Utility
{
    /// <summary>
    /// An image file could not be opened or read.
    /// </summary>
    public class AccessDeviceException : Exception
    {
        public AccessDeviceException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// diskpart could not prepare the VHD (create, attach, partition or detach it).
    /// </summary>
    public class PrepareDeviceException : Exception
    {
        public PrepareDeviceException(string message) : base(message)
        {
        }
    }

    public class DiskPartException : Exception
    {
        public DiskPartException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
