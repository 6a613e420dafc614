/*
 * Player mode in VMDC messages: Live 0 (the default), Recording 1, Snapshot 2.
 */
namespace Dravavik.Common.Models.VMDC;

public enum PlayerMode
{
    Live,
    Recording,
    Snapshot
}
