/*
 * Message actions numbered implicitly from 0: CreatePlayer is 0, Rewind is 5, StepForward is 6 and
 * HeartBeat is 54. Wherever these numbers are stored or exchanged, adding a member anywhere but
 * the end shifts every value after it.
 */
namespace Dravavik.Common.UI.Helpers;

public enum MessageActions
{
    CreatePlayer,
    /// <summary>Play</summary>
    Play,
    /// <summary>Play recording</summary>
    PlayRecording,  
    /// <summary>Pause</summary>
    Pause,
    /// <summary>Stop</summary>
    Stop,
    /// <summary>Rewind</summary>
    Rewind,
    StepForward,
    StepBackward,
    FastForward,
    FastRewind,
    SlowForward,
    SlowRewind,
    Snapshot,
    SeekPlayer,
    DestroyPlayer,
    Cleanup,
    VideoInfo,
    Display_VideoInfo,
    PositionChanged,
    Masking,
    AspectRatio,
    SwitchResolution,
    InitializeGST,
    EOS,
    PLAYER_RESOURCE_ERROR_FAILED,
    PlayerResChange,
    UnPause,
    DigitalZoom,
    FirstFrame,
    PlayerReconnect,
    Dewarp,
    PlayAudio,
    PauseAudio,
    StopAudio,
    UnPauseAudio,
    PlayAudioRecording,
    AudioRewind,
    AudioStepForward,
    AudioStepBackward,
    AudioFastForward,
    AudioFastRewind,
    AudioSlowForward,
    AudioSlowRewind,
    AudioSeekPlayer,
    AudioVolumeChange,
    ConvertThumbnail,
    ShowAnalytics,
    UpdateAIServerData,
    CreateSyncGroup,
    DeleteSyncGroup,
    AddToSyncGroup,
    RemoveFromSyncGroup,
    SetReferencePlayer,
    DewarpInfoRequest,
    HeartBeat,
}
