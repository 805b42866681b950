namespace Torritix.RALVORIA.ImageUploader.Services.Core.Model
{
    public enum EventStatus
    {
        Complete
    }
}
