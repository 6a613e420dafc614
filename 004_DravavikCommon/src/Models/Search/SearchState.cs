/*
 * Search progress; Completed is 0, so an unset state reads as Completed, not Idle.
 */
namespace Dravavik.Common.Models.Search
{
    public enum SearchState
    {
        Completed,
        Idle,
        Queued,
        Searching,
        Done,
    }
}
