namespace Dravavik.Common.Models.Search
{
    /// <summary>
    /// The request that starts an episode (museum) search on a region of one recording.
    /// </summary>
    public class MuseumSearchEpisodeQuery
    {
        public string StartTime { get; set; }
        public string EndTime { get; set; }

        /// <summary>
        /// The smallest object size, in blocks, that counts as a change.
        /// </summary>
        public int Sensitivity { get; set; }

        /// <summary>
        /// XML schema durations, e.g. "PT2.000S" and "PT40S".
        /// </summary>
        public string SearchWindowSize { get; set; }
        public string Timeout { get; set; }

        /// <summary>
        /// The blocks of the picture to watch.
        /// </summary>
        public short[] RegionOfInterest { get; set; }
        public bool ObjectTypeSearch { get; set; }
        public List<string> SelectedObjectTypes { get; set; }
    }
}
