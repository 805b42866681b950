namespace Torritix.RALVORIA.ImageUploader.Client.Core.Workflow
{
    /// <summary>
    /// State a page reports to the workflow. WorkflowViewModel acts on Ready, Complete, Error and
    /// ExpiredSession; every other spelling the pages raise is an alias of one of these or of
    /// Incomplete.
    /// </summary>
    public enum WorkState
    {
        /// <summary>Next is enabled.</summary>
        Ready,
        /// <summary>Next is enabled and the workflow moves on by itself.</summary>
        Complete,
        /// <summary>Next is disabled.</summary>
        Incomplete,
        /// <summary>The workflow is reset to the first page.</summary>
        Error,
        /// <summary>The session expired message is shown and the workflow is reset.</summary>
        ExpiredSession,

        CompleteSuccess = Ready,
        Completed = Ready,
        COMPLETED = Ready,
        NotRequired = Ready,
        PartialComplete = Ready,
        FinishSelected = Ready,
        FinishNext = Complete,
        Skipped = Complete,
        RequiresWork = Incomplete,
        PENDING = Incomplete,
        Failed = Incomplete,
        FinishBack = Incomplete,
        Cancelled = Error,
        CANCELLED = Error,
        Expired = ExpiredSession,
        SessionExpired = ExpiredSession
    }
}
