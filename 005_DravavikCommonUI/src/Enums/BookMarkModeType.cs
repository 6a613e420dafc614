/*
 * Mode a bookmark is handled in: create, edit, view or delete.
 */
namespace Dravavik.Common.UI.Enums;

public enum BookMarkModeType
{
    Create,
    Edit,
    View,
    Delete
}
