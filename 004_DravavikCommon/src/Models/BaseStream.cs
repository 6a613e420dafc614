/*
 * Holds the fields shared by audio and video streams: identity, enabled state, the source the
 * stream belongs to, and one set of streaming addresses each for the device and for the Nvr.
 */
using Dravavik.Common.Models.Enums;
using System;

namespace Dravavik.Common.Models
{
    public class BaseStream
    {
        public StreamingInfo DeviceStreamingInfo { get; set; }
        public bool Enabled { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
        public StreamingInfo NvrStreamingInfo { get; set; }
        public Guid SourceId { get; set; }
        public ResourceType SourceType { get; set; }
    }
}
