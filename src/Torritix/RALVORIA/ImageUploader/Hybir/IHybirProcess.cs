using System;
using Torritix.RALVORIA.ImageUploader.Hybir.Events;

namespace Torritix.RALVORIA.ImageUploader.Hybir
{
    /// <param name="details">For Log the engine's level name (LOG_INFO ...), for Error the failure type.</param>
    public delegate void LogMessageDelegate(MessageType type, string message, object details);

    /// <summary>
    /// One engine job: scan, analyze and upload. Its events come on the engine's thread.
    /// </summary>
    public interface IHybirProcess : IDisposable
    {
        /// <param name="pauseAfterScan">Hold in Finished after the scan until Resume.</param>
        /// <exception cref="Exceptions.HybirConfigurationException">The engine refused the targets or settings.</exception>
        /// <exception cref="Exceptions.HybirProcessException">The engine could not start.</exception>
        bool Start(string siNumber, Guid projectGuid, bool pauseAfterScan);

        /// <summary>
        /// Cancels the job; it ends in CompleteCancel before this returns.
        /// </summary>
        void Stop();

        void Pause();

        void Resume();

        TransferProcessState State { get; }

        /// <summary>
        /// Bytes to upload, known once the scan is Finished.
        /// </summary>
        long ContentSize { get; }

        event EventHandler<HybirProcessStateChangeEventArgs> StateChanged;

        event EventHandler<HybirProcessStepEventArgs> StepChanged;

        event LogMessageDelegate LogMessageHandler;
    }
}
