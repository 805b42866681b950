namespace Torritix.RALVORIA.ImageUploader.Hybir
{
    /// <summary>
    /// FaaS transfer type of an upload; None for a plain upload.
    /// </summary>
    public enum TransferType
    {
        None = 0,
        WimOnly = 60,
        Desktop = 70
    }

    /// <summary>
    /// State of an engine job. Finished: the scan is done and the job waits for Resume to upload.
    /// Completed is the view models' name of CompleteSuccess.
    /// </summary>
    public enum TransferProcessState
    {
        None = 0,
        InProgress = 1,
        Paused = 2,
        Finished = 3,
        CompleteSuccess = 4,
        CompleteCancel = 5,
        CompleteFailure = 6,
        Completed = CompleteSuccess
    }

    public enum TransferProcessStep
    {
        ShadowCopy = 1,
        Analyzing = 2,
        Inventorying = 3,
        UploadingInventory = 4,
        Uploading = 5,
        Verification = 6,
        Finalize = 7
    }

    public enum TransferFailureType
    {
        None = 0,
        LoginFailure = 1,
        NetworkFailure = 2,
        BackupFailure = 3
    }

    public enum MessageType
    {
        Log,
        Error
    }
}
