/*
 * Fulfils the VMDC monitoring and service contracts with fixed answers: tasks finish at once,
 * lookups give null, false or zero, and register, deregister and state-notify calls do nothing.
 * The four private fields are never assigned, so each list or stream property falls back to a
 * freshly built empty object on every read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Monitoring.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.VMDC;
using Dravavik.Common.Services;

namespace Dravavik.Mini.Services
{
    internal class MiniVmdcService : IVmdcMonitoringService, IVmdcService
    {
        private List<MonitorInfoResponse> _vmdcParticipants;
        private Subject<VmdcMessage> _vmdcMessageStream;
        private Subject<List<MonitorInfoResponse>> _allMonitorStream;
        private Subject<MonitorInfoResponse> _specificMonitorStream;

        public IReadOnlyList<MonitorInfoResponse> VmdcParticipants => _vmdcParticipants ?? new List<MonitorInfoResponse>();

        public IReadOnlyList<MonitorInfoResponse> AllReportedMonitors => _vmdcParticipants ?? new List<MonitorInfoResponse>();

        /// <summary>
        /// Each read makes a new Subject that nothing ever pushes to, so subscribers get no values
        /// or completion.
        /// </summary>
        public IObservable<VmdcMessage> VmdcMessageStream => _vmdcMessageStream ?? new Subject<VmdcMessage>();

        public IReadOnlyList<MonitoringInfoWrapper> AllMachineSpecificMonitors { get; }

        public IObservable<List<MonitorInfoResponse>> AllMonitorStream =>
            _allMonitorStream ?? new Subject<List<MonitorInfoResponse>>();

        public IObservable<MonitorInfoResponse> SpecificMonitorStream =>
            _specificMonitorStream ?? new Subject<MonitorInfoResponse>();

        public void ClearResources()
        {
        }

        public Task<bool> DeleteMonitor(string id)
        {
            // Reports success for any id, including null, without deleting anything.
            return Task.FromResult(true);
        }

        public void DeRegisterMonitorView(IMonitorView monitorView)
        {
        }

        /// <summary>
        /// Returns null whatever the flags are; the string overload below behaves the same.
        /// </summary>
        public MonitorInfoResponse GetNextMonitoringInfo(bool isMainMonitor = false, bool autoGenerate = true)
        {
            return null;
        }

        public Task LoadResources()
        {
            // Task.FromResult(1) yields an already completed Task<int>, which satisfies the
            // non-generic Task return type.
            return Task.FromResult(1);
        }

        public Task Notify(VmdcMessage payload, MonitorInfoRequest monitorInfoRequest = null)
        {
            return Task.FromResult(1);
        }

        public void NotifyVmdcState(VmdcState vmdcState, MonitorInfoRequest monitorInfoRequest, bool allowDrop = false)
        {
        }

        public bool QueryAlarmView()
        {
            return false;
        }

        public void RegisterMonitorView(IMonitorView monitorView)
        {
        }

        /// <summary>
        /// Returns a completed task holding a new empty list for any layout id, never null.
        /// </summary>
        public Task<List<MonitorInfoResponse>> SyncMonitorIds(string layoutId = null)
        {
            return Task.FromResult(new List<MonitorInfoResponse>());
        }

        public Task SyncVmdcState(VmdcStatePayload payload)
        {
            return Task.FromResult(1);
        }

        public Task<MonitorInfoResponse> UpdateMonitoringState(MonitorInfoRequest monitorInfoRequest)
        {
            // The cast gives FromResult a concrete type argument so it produces
            // Task<MonitorInfoResponse> carrying null.
            return Task.FromResult((MonitorInfoResponse) null);
        }
        public MonitorInfoResponse GetNextMonitoringInfo(string id)
        {
            return null;
        }

        public int GetNextMonitor()
        {
            return 0;
        }

        public bool IsOfflineTargetMonitor(string monitorId)
        {
            // No monitor id, including null, is ever treated as an offline target.
            return false;
        }
    }
}
