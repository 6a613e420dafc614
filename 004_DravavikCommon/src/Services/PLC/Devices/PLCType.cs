/*
 * Kinds of PLC device; the single member is TCP.
 */
namespace Dravavik.Common.Services.PLC.Devices;

public enum PLCType
{
    TCP
}
