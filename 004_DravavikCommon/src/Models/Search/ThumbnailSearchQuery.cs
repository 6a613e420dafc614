namespace Dravavik.Common.Models.Search
{
    /// <summary>
    /// A request for evenly spaced thumbnails of one recording between two times.
    /// </summary>
    public class ThumbnailSearchQuery
    {
        public string SourceId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int ImageCount { get; set; }

        /// <summary>
        /// An XML schema duration, e.g. "PT1M".
        /// </summary>
        public string Timeout { get; set; }
    }
}
