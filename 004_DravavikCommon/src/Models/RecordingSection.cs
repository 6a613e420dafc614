/*
 * Gives one Nvr's recording span, from earliest to latest, and the list of time sections inside
 * that span.
 */
using System;
using System.Collections.Generic;

namespace Dravavik.Common.Models
{
    public class RecordingSection
    {
        public DateTime EarliestRecording { get; set; }

        public DateTime LatestRecording { get; set; }

        public string NvrId { get; set; }

        public List<RecordingTimeSection> RecordingTimeSections { get; set; }
    }
}
