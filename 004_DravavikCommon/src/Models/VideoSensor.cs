/*
 * Links a sensor id to a host of any type and to an optional LPRVideoResourceDeviceId.
 */
using System;

namespace Dravavik.Common.Models
{
    public class VideoSensor
    {
        public object Host { get; set; }
        public Guid Id { get; set; }
        public Guid? LPRVideoResourceDeviceId { get; set; }
    }
}
