namespace Dravavik.Common.Models.Search
{
    /// <summary>
    /// One batch of thumbnails of a thumbnail search.
    /// </summary>
    public class ThumbnailSearchResult
    {
        public List<Thumbnail> Thumbnails { get; set; }
    }

    public class Thumbnail
    {
        public DateTime Time { get; set; }
        public string HttpUri { get; set; }
    }
}
