/*
 * Turns one AlarmSearchResult into a row for the alarm result list: the constructor copies the
 * result's fields once and maps its event type to a display name. Priority, Owner, State and
 * IsSelected raise change notifications when set. The constructor fills none of those four, nor
 * ResourceIcon. The remaining properties are plain and keep the copied values.
 */
using System;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Common.Models.Search;
namespace Dravavik.Search.ViewModels
{
    public class AlarmSearchResultDetails : LocaleVm
    {
        private int? priority;
        private string owner;
        private string state;
        private bool _isSelected;

        /// <summary>
        /// The result is dereferenced without a check, so it must not be null.
        /// </summary>
        public AlarmSearchResultDetails(AlarmSearchResult result)
        {
            SubscribeLocaleChange();

            this.AlarmConfigurationID = result.AlarmConfigurationID;
            this.AlarmName = result.AlarmName;
            this.AlarmStatus = result.AlarmStatus;
            this.AssignToUserName = result.AssignToUserName;
            this.Comments = result.Comments;
            this.ResourceName = result.ResourceName;
            this.AlarmID = result.AlarmID;
            this.RowID = result.RowID;
            // Stores a readable name rather than the raw enum; for example, EventType.VIDEO_LOSS
            // becomes "Recording Problem".
            this.EventName = GetEventName(result.EventType);
            this.StartDateTime = result.StartDateTime;
            this.EndDateTime=result.EndDateTime;
        }

        public string AlarmConfigurationID { get; set; }

        public string AlarmName { get; set; }

        public string AlarmStatus { get; set; }

        public string AssignToUserName { get; set; }

        public string Comments { get; set; }

        public string ResourceName { get; set; }

        public int AlarmID { get; set; }

        public int RowID { get; set; }

        public string EventName { get; set; }

        public int? Priority
        {
            get { return priority; }
            set
            {
                this.SetProperty(ref priority, value);
            }
        }

        public string Owner
        {
            get { return owner; }
            set
            {
                this.SetProperty(ref owner, value);
            }
        }

        public string State
        {
            get { return state; }
            set
            {
                this.SetProperty(ref state, value);
            }
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                SetProperty(ref _isSelected, value, nameof(IsSelected));
            }
        }
        public DateTime? EndDateTime { get; set; }
        public DateTime? StartDateTime { get; set; }

        public string ResourceIcon { get; set; }

        /// <summary>
        /// Only four event types have fixed English names, written as literals rather than read
        /// from the locale. Any other value falls back to its enum member name through ToString.
        /// </summary>
        private string GetEventName(EventType eventType)
        {
            switch (eventType)
            {
                case EventType.MP_MOTION_SDP_START:
                    return "Motion Detection";

                case EventType.AI_EVENT_HUMAN_DETECTION:
                    return "Human Detection";

                case EventType.VIDEO_LOSS:
                    return "Recording Problem";

                case EventType.AI_EVENT_VEHICLE_DETECTION:
                    return "Other Vehicle Detection";

                default:
                    return eventType.ToString();
            }
        }
    }
}
