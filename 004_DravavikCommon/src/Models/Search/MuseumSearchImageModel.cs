/*
 * Pairs a time string with an image URI.
 */
namespace Dravavik.Common.Models.Search
{
    public class MuseumSearchImageModel
    {
        public string Time { get; set; }
        public string Uri { get; set; }
    }
}
