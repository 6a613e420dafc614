namespace Dravavik.Common.Models.VMDC
{
    /// <summary>
    /// State a monitor reports to the video-matrix controller (VMDC) and the other players.
    /// </summary>
    public enum VmdcState
    {
        None,
        Idle,
        Active,
        Passive,
        Live,
        Disabled,
        Disconnected,
        Deleted_Monitor,
        VMDC
    }
}
