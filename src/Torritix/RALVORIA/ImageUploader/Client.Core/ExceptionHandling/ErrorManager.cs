using System;

namespace Torritix.RALVORIA.ImageUploader.Client.Core.ExceptionHandling
{
    /// <summary>
    /// Hands errors from anywhere in the client to whoever registered for them: the application
    /// shuts down on errors that require a restart, the support links open the log on critical ones.
    /// </summary>
    public class ErrorManager
    {
        public event EventHandler<ErrorRaisedEventArgs> ErrorRaised;

        public void RaiseError(object sender, string message, Exception exception, bool isCritical = false, bool requireRestart = false)
        {
            Logging.InternalLogger.LogError(sender == null ? "ErrorManager" : sender.GetType().Name, message, exception);

            var handler = ErrorRaised;
            if (handler != null)
            {
                handler(sender, new ErrorRaisedEventArgs(isCritical, requireRestart));
            }
        }
    }

    public class ErrorRaisedEventArgs : EventArgs
    {
        public ErrorRaisedEventArgs(bool isCritical, bool requireRestart)
        {
            IsCritical = isCritical;
            RequireRestart = requireRestart;
        }

        public bool IsCritical { get; private set; }
        public bool RequireRestart { get; private set; }
    }
}
