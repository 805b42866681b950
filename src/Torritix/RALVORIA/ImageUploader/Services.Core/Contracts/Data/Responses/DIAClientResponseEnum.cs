namespace Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Responses
{
    /// <summary>
    /// What the user answered to a DIA validation message.
    /// </summary>
    public enum DIAClientResponseEnum
    {
        NotSendToPET,
        Continue,
        Cancel
    }
}
