namespace Dravavik.Common.Models.Search
{
    /// <summary>
    /// The episodes an episode (museum) search has found so far, and whether it is done.
    /// </summary>
    public class MuseumSearchProgress
    {
        public SearchState SearchState { get; set; }
        public MuseumSearchEpisode[] Episodes { get; set; }
    }

    /// <summary>
    /// A stretch of recording in which the searched region changed.
    /// </summary>
    public class MuseumSearchEpisode
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Uri { get; set; }
    }
}
