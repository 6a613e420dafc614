/*
 * Holds plain timing data. Recordings, loops and drags are kept as start and end public fields,
 * and bookmarks as properties. TimelineControlModel is an empty class.
 */
using System;

namespace Dravavik.Common.Models
{
    public class TimelineControlModel
    {
        public TimelineControlModel()
        {
        }
    }

    /// <summary>
    /// These are public fields, not properties. Json.NET serializes public fields too, so they
    /// survive the JSON copy in UIModel.GetClone.
    /// </summary>
    public class RecordingInfo
    {
        public DateTime StartTime;
        public DateTime EndTime;
        public bool IsRemovedChannel;
    }

    public class LoopInfo
    {
        public DateTime StartTime;
        public DateTime EndTime;
    }

    public class DragInfo
    {
        public DateTime StartTime;
        public DateTime EndTime;
    }

    public class BookmarkInfo
    {
        public Guid Id { get; set; }
        public DateTime CreatedDate { get; set; }
        public Guid SourceId { get; set; }
        public DateTime Time { get; set; }

        public bool IsEditing { get; set; }
        public string Title { get; set; }

    }

}
