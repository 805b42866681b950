using System;

namespace Torritix.RALVORIA.ImageUploader.Library.Gateway
{
    /// <summary>
    /// The service session is unknown to the server or has expired.
    /// </summary>
    public class InvalidSessionException : Exception
    {
        public InvalidSessionException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The server refused the client: the session it sent was never issued.
    /// </summary>
    public class InvalidClientAccessException : Exception
    {
        public InvalidClientAccessException(string message, Exception innerException) : base(message, innerException) { }
    }
}
