namespace Dravavik.Common.Models.VMDC
{
    /// <summary>
    /// The player state a wall peer sends with a dropped video or audio resource, so the receiving
    /// player starts where the sender's stands (008 GridVm hands it to VideoResourceVm.SetPlayerState).
    /// </summary>
    public class VmdcPlayerExtendedPayload : VmdcPlayerPayload
    {
    }
}
