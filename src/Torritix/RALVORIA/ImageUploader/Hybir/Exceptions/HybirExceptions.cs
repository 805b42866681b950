using System;

namespace Torritix.RALVORIA.ImageUploader.Hybir.Exceptions
{
    /// <summary>
    /// The engine refused the job's settings (no or missing targets, bad service address).
    /// </summary>
    public class HybirConfigurationException : Exception
    {
        public HybirConfigurationException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// The engine could not sign in to the upload service.
    /// </summary>
    public class HybirLoginException : Exception
    {
    }

    /// <summary>
    /// The engine could not start the job.
    /// </summary>
    public class HybirProcessException : Exception
    {
        public HybirProcessException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
