namespace Dravavik.Common.Models.VMDC;

/// <summary>
/// The state of a monitor taking part in the shared (VMDC) grid.
/// </summary>
public enum VmdcState
{
    None,
    Active,
    Passive,
    Idle,
    Live,
    Disabled,
    Disconnected,
    Deleted_Monitor,
    VMDC
}
