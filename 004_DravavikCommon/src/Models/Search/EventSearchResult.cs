/*
 * Holds one event row from a search, with its times, source, type, operation and detail data as
 * raw strings, and adds typed views over those strings for display. EventDetailObject parses
 * EventDetailJson on demand. The date properties turn the time strings into DateTime values
 * through GetDateTimeObject and cache what they get. JsonIgnore keeps these derived views and the
 * selection flag out of serialization, so only the raw strings travel. IsSelected raises a change
 * notice through SetProperty so a list can track the selection.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Common.Models.Search
{
    public class EventSearchResult : SearchResult, ISelectableResource
    {
        public string EndTime { get; set; }
        public string EventDescription { get; set; }
        public string EventMode { get; set; }
        public string EventModeName { get; set; }
        public string EndDate { get; set; }
        public EventType EventType { get; set; }
        public string EventTypeName { get; set; }
        public string ExtraData { get; set; }
        private EventDetailJson _eventDetailObject;

        [JsonIgnore]
        public EventDetailJson EventDetailObject
        {
            get
            {
                try
                {
                    // EventDetailJson holds a JSON array; only its first element is kept, and an
                    // empty array gives null. A parse failure is swallowed and leaves the cache
                    // null, so a later read tries to parse again.
                    if (_eventDetailObject == null && !string.IsNullOrWhiteSpace(EventDetailJson))
                        _eventDetailObject = JsonConvert.DeserializeObject<EventDetailJson[]>(EventDetailJson)?.FirstOrDefault();
                }
                catch (Exception)
                {
                }

                return _eventDetailObject;
            }
        }

        public string EventDetailJson { get; set; }
        
        /// <summary>
        /// This field contains custom json string for Tooltip/Banner associated with alarm rule for showing additional details
        /// </summary>
        public string CustomTooltipData { get; set; }
        
        public int ID { get; set; }
        public string Operation { get; set; }
        public string OperationName { get; set; }
        public string OriginId { get; set; }
        public string OverlappingEndTime { get; set; }
        public string OverlappingStartTime { get; set; }
        
        [JsonIgnore]
        public DateTime? OverlappingStartDateTime { get => GetDateTimeObject(OverlappingStartTime); }

        [JsonIgnore]
        public DateTime? OverlappingEndTimeTime { get => GetDateTimeObject(OverlappingEndTime); }

        public string SourceId { get; set; }
        private string _sourceName;
        public string SourceName
        {
            // A source name equal to this exact text reads back as an empty string, while the
            // stored value stays unchanged.
            get => _sourceName == "Device Name Not Found." ? string.Empty : _sourceName;
            set => _sourceName = value;
        }
        public string SourceType { get; set; }
        public string SourceTypeName { get; set; }
        public string StartTime { get; set; }
        public string EventState { get; set; }

        public string GroupID { get; set; }
        public string OriginType { get; set; }
        public int TotalRecord { get; set; }

        public string ImagePath { get; set; }

        private DateTime? _endDateTime;
        private DateTime? _startDateTime;

        [JsonIgnore]
        public DateTime? EndDateTime
        {
            get
            {
                // The parsed value is cached only when it is not null; a null cache is filled
                // again on the next read.
                _endDateTime ??= GetDateTimeObject(EndTime);
                // A parse that yields default(DateTime) is stored as null, so callers get null
                // rather than year 1, and the next read runs GetDateTimeObject again.
                _endDateTime = _endDateTime != default(DateTime) ? _endDateTime : null;
                return _endDateTime;
            }
        }

        [JsonIgnore]
        public DateTime? StartDateTime
        {
            get
            {
                _startDateTime ??= GetDateTimeObject(StartTime);
                _startDateTime = _startDateTime != default(DateTime) ? _startDateTime : null;
                return _startDateTime;
            }
        }

        private DateTime _startDateTimeObject;

        [JsonIgnore]
        public DateTime StartDateTimeObject
        {
            get
            {
                // Unlike StartDateTime, this one is not nullable, so default(DateTime) marks "not
                // parsed yet". A start that parses to default is parsed again on every read.
                if (_startDateTimeObject == default(DateTime))
                    _startDateTimeObject = GetDateTimeObject(StartTime);

                return _startDateTimeObject;
            }
        }

        public string ResourceIcon { get; set; }

        private bool _isSelected;

        [JsonIgnore]
        public bool IsSelected
        {
            get => _isSelected;
            // Uses SetProperty from the base class instead of a plain assignment, so a change
            // notice can go to bound views.
            set => SetProperty(ref _isSelected, value, nameof(IsSelected));
        }
    }

    public class EventSearchExtraData
    {
        public string OwnerId { get; set; } // Group/recipient/user Id
        public string OwnerName { get; set; } // Group/recipient/user name
        public string Title { get; set; } // Notification Title
        public string Description { get; set; } // Notification Description / message
    }
}
