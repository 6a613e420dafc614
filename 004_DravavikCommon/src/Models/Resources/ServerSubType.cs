/*
 * Server sub-kinds; None sits at 3, so default(ServerSubType) is EventFramework, not None.
 */
namespace Dravavik.Common.Models.Resources;

public enum ServerSubType
{
    EventFramework,
    GenericRTSP,
    Mobile,
    None,
    ValnebexNetDevice,
    ValnebexNetGateway,
    AICamera,
    DravavikNVRPlus,
    NVR,
    Recording,
    RedundancyNvr,
    Remote,
    Svr
}
