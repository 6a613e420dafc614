/*
 * Origin kinds: six members numbered 0 to 5 in declaration order.
 */
namespace Dravavik.Configuration.Models
{
    public enum OriginType
    {
        AppServer,
        ArchiveAgent,
        Device,
        NVR,
        RasAgent,
        RNVRCluster
    }
}
