/*
 * Asks for recordings between a start and an end time, with the minimum gap and the timeout passed
 * as strings.
 */
using Dravavik.Common.Models.Enums;

using System;

namespace Dravavik.Common.Models
{
    public class RecordingSearchQuery 
    {
        public DateTime EndTime { get; set; }

        public string MinGapPeriod { set; get; }

        public DateTime StartTime { get; set; }

        public string Timeout { get; set; }
    }
}
