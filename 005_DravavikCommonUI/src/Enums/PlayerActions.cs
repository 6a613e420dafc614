/*
 * Player actions numbered from 0; None is the default.
 */
namespace Dravavik.Common.UI.Enums;

public enum PlayerActions
{
    None,
    ChangePlaybackTime,
    GoToCurrentTime,
    SeekRequested,
    SeekRequestedOnEOS
}
