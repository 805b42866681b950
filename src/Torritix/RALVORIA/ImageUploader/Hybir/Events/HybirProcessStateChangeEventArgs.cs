/*
 * Event data for a job's state change: the new state, the engine's message and the failure type.
 * The setters are private, so one handler cannot change what the next handler sees.
 */
using System;

namespace Torritix.RALVORIA.ImageUploader.Hybir.Events
{
    public class HybirProcessStateChangeEventArgs : EventArgs
    {
        public HybirProcessStateChangeEventArgs(TransferProcessState state, string message, TransferFailureType failureType)
        {
            State = state;
            Message = message;
            FailureType = failureType;
        }

        public TransferProcessState State { get; private set; }

        public string Message { get; private set; }

        /// <summary>
        /// Why the job failed, when State is CompleteFailure.
        /// </summary>
        public TransferFailureType FailureType { get; private set; }
    }
}
