/*
 * Numbers the actions carried in player messages, from creating a player through playback control,
 * audio, sync groups and channel changes. Members 0 to 31 and 56 to 64 have explicit numbers; the
 * audio and sync block between them is numbered by position.
 */
namespace Dravavik.Common.Models.Player
{
    public enum MessageActions
    {
        CreatePlayer = 0,
        Play = 1,
        PlayRecording = 2,
        Pause = 3,
        Stop = 4,
        Rewind = 5,
        StepForward = 6,
        StepBackward = 7,
        FastForward = 8,
        FastRewind = 9,
        SlowForward = 10,
        SlowRewind = 11,
        Snapshot = 12,
        SeekPlayer = 13,
        DestroyPlayer = 14,
        Cleanup = 15,
        VideoInfo = 16,
        Display_VideoInfo = 17,
        PositionChanged = 18,
        Masking = 19,
        AspectRatio = 20,
        ClearAspectRatio = 21,
        SwitchResolution = 22,
        InitializeGST = 23,
        EOS = 24,
        PLAYER_RESOURCE_ERROR_FAILED = 25,
        PlayerResChange = 26,
        UnPause = 27,
        DigitalZoom = 28,
        FirstFrame = 29,
        PlayerReconnect = 30,
        Dewarp = 31,
        /// <summary>
        /// PlayAudio takes 32, one past Dewarp, and each following member adds one, ending with
        /// HeartBeat at 55.
        /// </summary>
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
        /// <summary>
        /// 56 continues right after HeartBeat; adding a member to the unnumbered block above would
        /// push HeartBeat to 56, giving two members that number.
        /// </summary>
        VideoChannelUpdate = 56,
        AudioChannelUpdate = 57,
        VolumeChange = 58,
        CaptureAudio = 59,
        ReleaseAudio = 60,
        AddChannel = 61,
        RemoveChannel = 62,
        Logoff = 63,
        AudioFailure = 64,
    }
}
