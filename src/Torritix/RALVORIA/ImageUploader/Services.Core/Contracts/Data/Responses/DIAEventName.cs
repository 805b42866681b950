namespace Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Responses
{
    public enum DIAEventName
    {
        VERSION_VALID,
        VERSION_WARN,
        VERSION_INVALID,
        VERSION_NOT_FOUND,
        ERROR_SERVER
    }
}
