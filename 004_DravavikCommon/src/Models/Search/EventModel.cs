/*
 * Describes an event type: its code, names, visibility, optional parent code and source type, and
 * flags for which settings apply. Each event can carry one OperationalEventTypeOrderMappingModel.
 * Every field of that mapping is nullable, so a mapping may be only partly filled.
 */
namespace Dravavik.Common.Models.Search
{
    public class EventModel
    {
        public int ID { get; set; }
        public string EventName { get; set; }
        public int EventCode { get; set; }
        public string EventDisplayText { get; set; }
        public string EventDescription { get; set; }
        public bool IsActive { get; set; }
        public bool IsVisible { get; set; }
        /// <summary>
        /// Null when there is no parent code; int? keeps this case apart from code 0.
        /// </summary>
        public int? ParentEventCode { get; set; }
        public string EventSourceName { get; set; }
        public int? SourceType { get; set; }
        public string EventMode { get; set; }
        public string RelatedResources { get; set; }
        public bool IsMinimalDurationSettingsApplicable { get; set; }
        public bool IsBookmarkRealtedSettingsApplicable { get; set; }
        public OperationalEventTypeOrderMappingModel OperationalEventTypeOrderMapping { get; set; }
    }

    /// <summary>
    /// Every member is int?, so a missing value reads as null rather than 0.
    /// </summary>
    public class OperationalEventTypeOrderMappingModel
    {
        public int? EventCode { get; set; }
        public int? OperationalEventId { get; set; }
        public int? Order { get; set; }
        public int? ParentTypeOperationalEventId { get; set; }
    }
}
