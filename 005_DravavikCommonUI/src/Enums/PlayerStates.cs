/*
 * Seventeen player states numbered implicitly from 0, so an unset field holds None.
 */
namespace Dravavik.Common.UI.Enums;

public enum PlayerStates
{
    None,
    PlayLive,
    PlayRecordingLive,
    SwitchToLive,
    Rewind,
    PlaySeekedRecording,
    Pause,
    FastForward,
    FastRewind,
    SlowMode,
    StepForward,   
    StepRewind,
    Stop,
    ThumbnailSearchRecording,
    LoopMode,
    UnPause,
    Seek
}
