namespace Torritix.RALVORIA.ImageUploader.Services.Core.Model
{
    public enum ExportComplianceStatus
    {
        Incomplete,
        Complete
    }
}
