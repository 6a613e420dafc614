/*
 * Saved monitoring view-model state; the view manager matches, merges and restores windows by
 * MonitorInfoResponse.Id.
 */
using Dravavik.Common.Models.App;

namespace Dravavik.Monitoring.Persistence;

public class MonitoringVmState
{
    public MonitorInfoResponse MonitorInfoResponse { get; set; }
    public TabState TabVmState { get; set; }    
    public Guid ViewId { get; set; }
    public int MonitorId { get; set; }
}
