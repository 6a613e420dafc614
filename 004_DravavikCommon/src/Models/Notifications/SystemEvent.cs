/*
 * General system event with scope, state, type and source details. It carries an optional
 * partner-specific payload for access control, plate or face events, and an array of extra
 * key/value data with lookup helpers.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Common.Models.Notifications
{
  public  class SystemEvent
    {
        public EventScope Scope { get; set; }
        public AccessControlPartnerEvent AccessControlTypeEvent { get; set; }
        public EventMode EventMode { get; set; }
        public EventGeneratorSourceName EventSourceName { get; set; }
        public EventState EventState { get; set; }
        public EventType EventType { get; set; }
        public KeyValue[] ExtraData { get; set; }
        public int ID { get; set; }
        public LPRPartnerEvent LPRTypeEvent { get; set; }
        public FRPartnerEvent FacialRecognitionTypeEvent { get; set; }
        public EventOperation Operation { get; set; }
        public Guid OriginId { get; set; }
        public OriginType OriginType { get; set; }
        public Guid SourceId { get; set; }
        public SourceType SourceType { get; set; }
        public string ExtraDataXml { get; set; }
        public DateTime Time { get; set; }

        /// <summary>
        /// Returns the first ExtraData entry whose Key matches ignoring case under ordinal
        /// comparison. It returns null when ExtraData is null or nothing matches, and with
        /// duplicate keys the earliest entry in the array wins.
        /// </summary>
        public KeyValue GetKeyValue(string key)
        {
            return ExtraData?.FirstOrDefault(v => string.Equals(v.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Shorthand lookup for the "Object" key, so an entry keyed "object" also matches.
        /// </summary>
        public KeyValue GetObject()
        {
            return GetKeyValue("Object");
        }
    }
}
