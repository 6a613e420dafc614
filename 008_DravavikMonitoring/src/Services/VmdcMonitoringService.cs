/*
 * Wraps an IVmdcService for the monitoring module: almost every member forwards straight to it,
 * and the properties read through on each access. NotifyVmdcState is the exception, because it
 * builds a broadcast state-change message and rewrites the request's extra data before sending. A
 * logout flag, driven by the pre-logout event and the login status stream, marks notifications
 * sent during logout as deleted.
 */
using Prism.Events;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.VMDC;
using Dravavik.Common.Services;
using Dravavik.Monitoring.Contracts;

namespace Dravavik.Monitoring.Services;

internal class VmdcMonitoringService : IVmdcMonitoringService, IVmdcService
{
    /// <summary>
    /// Set to true by PreLogoutEvent and set to the negation of each login status value, so a true
    /// login status clears it again.
    /// </summary>
    private bool _isLoggingOut;
    private ISystemLogger _logger;
    private IVmdcService _vmdcService;
    private IAuthService _authService;

    public VmdcMonitoringService(IVmdcService vmdcService, ILoggerFactory loggerFactory, IAuthService authService,
        IEventAggregator eventAggregator)
    {
        _vmdcService = vmdcService;
        _logger = loggerFactory.GetSystemLogger(Modules.MonitoringModule);
        _authService = authService;

        _ = eventAggregator.GetEvent<PreLogoutEvent>().Subscribe(() => { _isLoggingOut = true; });
        _authService.LoginStatusStream.Subscribe(v => _isLoggingOut = !v);
    }

    public void ClearResources()
    {
        _vmdcService.ClearResources();
    }

    public async Task<bool> DeleteMonitor(string id)
    {
        return await _vmdcService.DeleteMonitor(id);
    }

    public void DeRegisterMonitorView(IMonitorView monitorView)
    {
        _vmdcService.DeRegisterMonitorView(monitorView);
    }

    public MonitorInfoResponse GetNextMonitoringInfo(bool isMainMonitor = false, bool autoGenerate = true)
    {
        return _vmdcService.GetNextMonitoringInfo(isMainMonitor, autoGenerate);
    }

    public MonitorInfoResponse GetNextMonitoringInfo(string id)
    {
        return _vmdcService.GetNextMonitoringInfo(id);
    }

    public int GetNextMonitor()
    {
        return _vmdcService.GetNextMonitor();
    }

    public bool IsOfflineTargetMonitor(string monitorId)
    {
        return _vmdcService.IsOfflineTargetMonitor(monitorId);
    }

    public async Task LoadResources()
    {
        await _vmdcService.LoadResources();
    }

    public async Task Notify(VmdcMessage payload, MonitorInfoRequest? monitorInfoRequest = null)
    {
        await _vmdcService.Notify(payload, monitorInfoRequest);
    }

    /// <summary>
    /// Does nothing for a null request. Otherwise it changes monitorInfoRequest in place: IsVmdc is
    /// true only for the VMDC state, Isdeleted is true while logging out or for Deleted_Monitor,
    /// IsDisabled is set to the string "false", and AllowDropOnVmdcOther copies allowDrop. For
    /// example, Deleted_Monitor outside logout gives IsVmdc false and Isdeleted true.
    /// </summary>
    public void NotifyVmdcState(VmdcState vmdcState, MonitorInfoRequest monitorInfoRequest, bool allowDrop = false)
    {
        if (monitorInfoRequest is null) return;
        // The payload copies GridId and DetachedViewId from the request, along with the state and
        // the drop flag.
        var message = new VmdcMessage
        {
            CommandType = CommandType.Broadcast,
            VmdcCommand = VmdcCommands.Broadcast_State_Change,
            VmdcPayload = new VmdcStateChangePayload
            {
                VmdcState = vmdcState,
                GridId = monitorInfoRequest.GridId,
                ViewId = monitorInfoRequest.DetachedViewId,
                AllowDrop = allowDrop
            }
        };

        // Extra data is created only when absent, so existing fields other than those set below
        // are kept.
        monitorInfoRequest.VmdcExtraData ??= new VmdcMonitorExtraData();
        monitorInfoRequest.VmdcExtraData.IsVmdc = vmdcState == VmdcState.VMDC;
        monitorInfoRequest.VmdcExtraData.Isdeleted = _isLoggingOut || vmdcState is VmdcState.Deleted_Monitor;
        monitorInfoRequest.VmdcExtraData.IsDisabled = "false";
        // The window state from GetWindowState is used when it is non-null, otherwise a new one is
        // made, and either is assigned back with only AllowDropOnVmdcOther changed.
        var ows = monitorInfoRequest.VmdcExtraData.GetWindowState() ?? new VmdcWindowState();
        ows.AllowDropOnVmdcOther = allowDrop;
        monitorInfoRequest.VmdcExtraData.WindowState = ows;

        // The Notify task is not awaited here, so this method returns before the send completes.
        _vmdcService.Notify(message, monitorInfoRequest);
    }

    public bool QueryAlarmView()
    {
        return _vmdcService.QueryAlarmView();
    }

    public void RegisterMonitorView(IMonitorView monitorView)
    {
        _vmdcService.RegisterMonitorView(monitorView);
    }

    public async Task<List<MonitorInfoResponse>> SyncMonitorIds(string? layoutId = null)
    {
        return await _vmdcService.SyncMonitorIds(layoutId);
    }

    public async Task SyncVmdcState(VmdcStatePayload payload)
    {
        await _vmdcService.SyncVmdcState(payload);
    }

    public async Task<MonitorInfoResponse> UpdateMonitoringState(MonitorInfoRequest monitorInfoRequest)
    {
        return await _vmdcService.UpdateMonitoringState(monitorInfoRequest);
    }

    #region Properties

    public IReadOnlyList<MonitorInfoResponse> VmdcParticipants => _vmdcService.VmdcParticipants;
    public IReadOnlyList<MonitorInfoResponse> AllReportedMonitors => _vmdcService.AllReportedMonitors;
    public IObservable<VmdcMessage> VmdcMessageStream => _vmdcService.VmdcMessageStream;
    public IObservable<List<MonitorInfoResponse>> AllMonitorStream => _vmdcService.AllMonitorStream;
    public IObservable<MonitorInfoResponse> SpecificMonitorStream => _vmdcService.SpecificMonitorStream;
    public IReadOnlyList<MonitoringInfoWrapper> AllMachineSpecificMonitors => _vmdcService.AllMachineSpecificMonitors;

    #endregion
}
