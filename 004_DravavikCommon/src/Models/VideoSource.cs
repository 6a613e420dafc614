/*
 * Describes one video source by its sensor id, source id and search flag.
 */
using System;

namespace Dravavik.Common.Models
{
    public class VideoSource
    {
        public bool SearchEnabled { get; set; }
        public int SensorId { get; set; }
        public Guid SourceId { get; set; }

        /// <summary>
        /// Returns a new instance with the same three values. Since bool, int and Guid are value
        /// types, this is a full copy.
        /// </summary>
        public VideoSource Clone()
        {
            var videoSource = new VideoSource()
            {
                SearchEnabled = SearchEnabled,
                SensorId = SensorId,
                SourceId = SourceId
            };

            return videoSource;
        }
    }
}
