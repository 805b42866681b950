namespace Torritix.RALVORIA.ImageUploader.Client.Core.Models
{
    public enum StepState
    {
        NotRun,
        Running,
        Complete,
        Failed
    }

    /// <summary>
    /// Project state as sent to the server.
    /// </summary>
    public enum JobStatus
    {
        Unknown,
        Scanning,
        InProgress,
        Complete,
        Canceled,
        Failed,
        ImageUploadStandardImaging,
        ImageUploadRequiresManualExportControl
    }

    /// <summary>
    /// How the content is sent: whole files (SNAPSHOT) or de-duplicated blocks (DEDUPE).
    /// </summary>
    public enum JobType
    {
        Monolithic,
        SNAPSHOT = Monolithic,
        DeDuplication,
        DEDUPE = DeDuplication,
        WimCapture
    }

    /// <summary>
    /// Line of business of a CC upload. The names match ProjectLOBTypeID, which they are parsed into.
    /// </summary>
    public enum LOBType
    {
        None,
        Desktop,
        Notebook,
        AllinOne
    }

    /// <summary>
    /// Content type ids of the server setting ImageContentTypesDisplayed; 0 is unknown.
    /// </summary>
    public enum ImageContentType : byte
    {
        Unknown = 0,
        UnKnown = Unknown,
        Directory = 1,
        DCSD = 2,
        FactoryPreBuiltImageSolution = 3,
        ContainerConfiguration = 4,
        ImageAssist = 5
    }
}
