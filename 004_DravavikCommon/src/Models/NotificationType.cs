/*
 * Change kinds in a notification: Added 0, Modified 1, Deleted 2.
 */
namespace Dravavik.Common.Models;

public enum NotificationType
{
    Added,
    Modified,
    Deleted,
}
