/*
 * Manages monitor information: read-only lists of participants, reported monitors and
 * machine-specific monitors, streams of all monitors, a specific monitor and messages, and calls
 * to update, sync, delete and notify. Monitor views are added and removed through
 * RegisterMonitorView and DeRegisterMonitorView, and LoadResources and ClearResources load and
 * clear the service's data.
 */
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.VMDC;
using Dravavik.Common.Services;

namespace Dravavik.Common.Contracts
{
    public interface IVmdcService
    {
        IReadOnlyList<MonitorInfoResponse> VmdcParticipants { get; }
        IReadOnlyList<MonitorInfoResponse> AllReportedMonitors { get; }
        IObservable<VmdcMessage> VmdcMessageStream { get; }
        IReadOnlyList<MonitoringInfoWrapper> AllMachineSpecificMonitors { get; }
        IObservable<List<MonitorInfoResponse>> AllMonitorStream { get; }

        Task<MonitorInfoResponse> UpdateMonitoringState(MonitorInfoRequest monitorInfoRequest);

        IObservable<MonitorInfoResponse> SpecificMonitorStream { get; }
        Task Notify(VmdcMessage payload, MonitorInfoRequest monitorInfoRequest = null);
        Task<List<MonitorInfoResponse>> SyncMonitorIds(string layoutId = null);
        void RegisterMonitorView(IMonitorView monitorView);
        void DeRegisterMonitorView(IMonitorView monitorView);
        bool QueryAlarmView();
        /// <summary>
        /// Overloads: this one selects by two flags that default to isMainMonitor false and
        /// autoGenerate true, while the other takes a string id; GetNextMonitor returns an int
        /// instead of a MonitorInfoResponse.
        /// </summary>
        MonitorInfoResponse GetNextMonitoringInfo(bool isMainMonitor = false, bool autoGenerate = true);
        Task SyncVmdcState(VmdcStatePayload payload);
        Task LoadResources();
        Task<bool> DeleteMonitor(string id);
        void ClearResources();
        MonitorInfoResponse GetNextMonitoringInfo(string id);
        int GetNextMonitor();
        bool IsOfflineTargetMonitor(string monitorId);
    }
}
