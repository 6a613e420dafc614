using System;
using System.Linq;
using Newtonsoft.Json;
using Dravavik.Common.Models.Alarms;

namespace Dravavik.Common.Models.Search
{
    /// <summary>
    /// One alarm row of an alarm search report: the alarm search row plus the procedure, image,
    /// priority and event details that the report shows.
    /// </summary>
    public class AlarmQueryReportObject : AlarmSearchResult
    {
        private EventDetailJson _eventDetailObject;

        public string ProcedureID { get; set; }
        public string ImagePath { get; set; }
        public int Priority { get; set; }
        public string EventDetailJson { get; set; }

        /// <summary>
        /// Parsed once from the first element of the EventDetailJson array, as for event search
        /// results; malformed JSON leaves it null.
        /// </summary>
        [JsonIgnore]
        public EventDetailJson EventDetailObject
        {
            get
            {
                try
                {
                    if (_eventDetailObject == null && !string.IsNullOrWhiteSpace(EventDetailJson))
                        _eventDetailObject = JsonConvert.DeserializeObject<EventDetailJson[]>(EventDetailJson)?.FirstOrDefault();
                }
                catch (Exception)
                {
                }

                return _eventDetailObject;
            }
        }
    }
}
