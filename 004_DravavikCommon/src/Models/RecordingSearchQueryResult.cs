/*
 * Carries back only the search token, which RecordingDetails also holds.
 */
namespace Dravavik.Common.Models
{
    public class RecordingSearchQueryResult
    {
        public string SearchToken { get; set; }
    }
}
