namespace Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Responses
{
    /// <summary>
    /// Whether an image can be uploaded against an SI number or CTM component.
    /// </summary>
    public enum SiNumberStatus
    {
        Available,
        InProgress,
        PreventUpload,
        Error
    }
}
