/*
 * Extends IVmdcService with a call that reports a VmdcState with its request; allowDrop defaults
 * to false.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.VMDC;

namespace Dravavik.Monitoring.Contracts;

public interface IVmdcMonitoringService : IVmdcService
{
    void NotifyVmdcState(VmdcState vmdcState, MonitorInfoRequest monitorInfoRequest, bool allowDrop = false);
}
