/*
 * Describes a playback stream's addresses, credentials, server and time span, and tests those
 * times by their year only.
 */
using System;

namespace Dravavik.Common.Models
{
    public class RecordingStream
    {
        public Credentials Credentials { get; set; }

        public DateTime EndTime { get; set; }

        public string HttpPlaybackFrameUri { get; set; }

        public string HttpsPlaybackFrameUri { get; set; }

        public string HttpsUri { get; set; }

        public string HttpUri { get; set; }

        public bool IsRemote { get; set; }

        public string RtspUri { get; set; }

        public string ServerId { get; set; }

        public string ServerType { get; set; }

        public DateTime StartTime { get; set; }

        public bool IsStreamingLive()
        {
            // True only when EndTime falls in year 9999, the year of DateTime.MaxValue, and
            // StartTime is not in year 1. An EndTime that was never set is in year 1, so it gives
            // false.
            if (EndTime.Year == DateTime.MaxValue.Year)
            {
                return (StartTime.Year != DateTime.MinValue.Year);
            }

            return false;
        }

        public bool IsRecordingAvailable()
        {
            // A StartTime that was never set equals default(DateTime), which is in year 1, so it
            // reports false.
            return (StartTime.Year != DateTime.MinValue.Year);
        }
    }
}
