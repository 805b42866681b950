namespace Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Responses
{
    public enum DIAvalidationStatus
    {
        VALID,
        WARNING,
        ERROR
    }
}
