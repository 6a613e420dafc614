/*
 * Names the two bookmark actions passed to IResourceService.CreateBookmarkEvent.
 */
namespace Dravavik.Common.Models
{
    public enum BookmarkActions
    {
        Create,
        Delete,
    }
}
