/*
 * Storage target kinds for NVR volumes, numbered 0 to 2 by position.
 */
namespace Dravavik.Common.Models.NVR
{
    public enum CloudType
    {
        Amazon,
        NAS,
        Wasabi
    }
}
