using System;

namespace Torritix.RALVORIA.ImageUploader.Services.Core.Model
{
    /// <summary>
    /// One entry of a project's event log.
    /// </summary>
    public class EventDetails
    {
        public EventStatus EventStatus { get; set; }

        public string EventType { get; set; }

        public DateTime EventTime { get; set; }
    }
}
