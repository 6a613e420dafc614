/*
 * One start-to-end span inside a RecordingSection.
 */
using System;

namespace Dravavik.Common.Models
{
    public class RecordingTimeSection
    {
        public DateTime EndTime { get; set; }

        public DateTime StartTime { get; set; }
    }
}
