/*
 * Alarm record whose EventDetailJson string holds a JSON array of event details. EventDetailObject
 * parses that array on demand and keeps only its first element.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Dravavik.Common.Models.Alarms
{
    public class AlarmAdditionalInfo
    {
        private EventDetailJson? _eventDetailObject;
        [JsonIgnore]
        public EventDetailJson? EventDetailObject
        {
            get
            {
                try
                {
                    // The parse runs only while the cache is null. A later change to
                    // EventDetailJson is not picked up once a value is cached, and an empty array
                    // or a parse error leaves null, so the next read tries again.
                    if (_eventDetailObject == null && !string.IsNullOrWhiteSpace(EventDetailJson))
                    {
                        this._eventDetailObject = JsonConvert.DeserializeObject<EventDetailJson[]>(EventDetailJson)?.FirstOrDefault();
                    }
                }
                catch (Exception)
                {
                }
                return _eventDetailObject;
            }
        }
        public string? EventDetailJson { get; set; }
        public int EventType { get; set; }
        public int ID { get; set; }
        public string? ImagePath { get; set; }
        public string? CutImagePath { get; set; }
        public int InputType { get; set; }
    }
}
