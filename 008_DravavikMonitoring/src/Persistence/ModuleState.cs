/*
 * One monitoring window's saved view-model state and layout; LoadState skips entries whose
 * IsExcludedFromRTLD is true.
 */
using Dravavik.Common.Persistence;

namespace Dravavik.Monitoring.Persistence;

public class ModuleState
{
    public bool? IsExcludedFromRTLD { get; set; }
    public MonitoringVmState MonitoringVmState { get; set; }
    public LayoutInfo LayoutInfo { get; set; }
}
