using Dravavik.Common.Models.App;

namespace Dravavik.Common.Models.VMDC;

/// <summary>
/// A reported monitor together with whether the current user is entitled to it.
/// </summary>
public class MonitoringInfoWrapper(MonitorInfoResponse monitorInfo)
{
    public MonitorInfoResponse MonitorInfo { get; set; } = monitorInfo;
    public bool IsUserEntitled { get; set; }
}
