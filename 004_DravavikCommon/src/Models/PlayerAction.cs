/*
 * Sync-group and play events of players; None is 0, the default.
 */
namespace Dravavik.Common.Models;

public enum PlayerAction
{
    None,
    GroupCreated,
    GroupDeleted,
    SyncInitiated,
    SyncTerminated,
    Play,
    Pause
}
