namespace Torritix.RALVORIA.ImageUploader.Services.Core.Contracts.Data.Responses
{
    public class DIAEvent
    {
        public DIAEventName eventName { get; set; }

        public string details { get; set; }

        public DIAvalidationStatus eventLevel { get; set; }
    }
}
