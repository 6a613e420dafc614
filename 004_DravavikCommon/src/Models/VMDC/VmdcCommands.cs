namespace Dravavik.Common.Models.VMDC
{

    /// <summary>
    /// Defines all the commands that may be sent between Players in VMDC
    /// </summary>
    public enum VmdcCommands
    {
        StatusRequest,
        ParticipantsUpdated,
        VmdcStateChange,
        ChangeLayout,
        StopAll,
        StopPlayer,
        TabClosed,
        TabSwitched,
        RemoveResources,
        ResourceDropped,
        FolderDropped,
        CellResized,
        VmdcPreservedState,
        NoOperation,
        ResourcesSwapped,
        LoopInfoChanged,
        ResourceStateRequested,
        PlayerStateRequested,
        GetPlayerStatus,
        PlayerStateChanged,
        VmdcPlayerStateChanged,
        SwitchToPlayback,
        SwitchToLive,
        View360Change,
        DigitalZoom,
        BookMarkDotShow,
        ContextmenuToggleMask,
        RequestMaskingChange,
        BookMarkUpdated,
        PlayFromTime,
        RequestStatus,
        AcknowledgeStatus,
        AcknowledgedWindow,
        DetachedDeletedMonitor,
        DetachStatus,
        MakeChangeLayout,
        MainWindowSync,
        RealTimePlayStatus,
        RemotePlayerStatus,
        ResumeSync,
        StopSync,
        SuspendSync,
        SyncMonitors,
        Warning,
        Undo
    }
}
