namespace Dravavik.Common.Models.Search
{
    /// <summary>
    /// The handle of a running episode (museum) search, used to poll its results.
    /// </summary>
    public class MuseumSearchToken
    {
        public string SearchToken { get; set; }
    }
}
