/*
 * Keeps this client's view of the alarm monitors reported by the app server, the subset that
 * belongs to this machine, and which of those are already claimed by registered monitor views or
 * handed out. Monitor lists arrive from the resource service's MonitorInfoStream and from
 * configuration notifications. They are cached, narrowed to this machine by
 * LoadAllMachineMonitors, indexed by ResetMonitorIdMap, and republished through AllMonitorStream
 * and SpecificMonitorStream. Outgoing VMDC messages are posted to the server by SyncVmdcState, and
 * incoming VMDCCommand events are turned back into VmdcMessages on VmdcMessageStream. Id
 * allocation and the claim map share lock(this).
 */
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.VMDC;

namespace Dravavik.Common.Services;

public class VmdcService : IVmdcService
{
    /// <summary>
    /// Base path for posting monitor states and view id syncs, and, with an id appended, for
    /// deletes.
    /// </summary>
    private const string AlarmMonitoringApi = "/AppServer/api/v1/AlarmMonitoring";
    /// <summary>
    /// GET on this path returns every monitor the server knows; both GetVmdcMonitorInfo and
    /// LoadAllMachineMonitors read it.
    /// </summary>
    private const string VmdcMonitoringApi = "/AppServer/api/v1/VmdcMonitors";

    /// <summary>
    /// Compared with ClientMachineName to decide which monitors belong to this workstation:
    /// case-insensitively in LoadAllMachineMonitors, with exact equality in the New-event handler.
    /// </summary>
    private readonly string _machineName = Environment.MachineName;
    private readonly ISystemLogger _logger;
    private readonly IWebApiClient _webApiClient;
    private readonly INotificationService _notificationService;
    private readonly IAuthZService _authZService;
    /// <summary>
    /// One-shot wait for a subscriber id, set in the MonitorInfoStream handler and disposed in
    /// ClearResources.
    /// </summary>
    private IDisposable? _subscription;

    private readonly List<IMonitorView> _monitorViewList = new();
    /// <summary>
    /// Its token is passed to the posts in UpdateMonitoringState and SyncVmdcState.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    private readonly Subject<VmdcMessage> _messageSubject = new();
    /// <summary>
    /// Buffer of one, so a late subscriber receives the latest list at once; ClearResources pushes
    /// null into it.
    /// </summary>
    private readonly ReplaySubject<List<MonitorInfoResponse>?> _allMonitorSubject = new(1);
    private readonly Subject<MonitorInfoResponse?> _specificMonitorSubject = new();
    private List<MonitorInfoResponse> _vmdcParticipants = new();
    private List<MonitoringInfoWrapper> _allReportedMonitors = new();
    private List<MonitoringInfoWrapper> _allMachineSpecificMonitors = new();
    /// <summary>
    /// Key is one of this machine's monitors; the value is true once a registered view matches it
    /// or GetNextMonitoringInfo has handed it out. ResetMonitorIdMap rebuilds it.
    /// </summary>
    private readonly Dictionary<MonitoringInfoWrapper, bool> _monitorIdMap = new();
    /// <summary>
    /// Monitor ids reserved by GetNextMonitor; only the keys are read. An entry is released when a
    /// New event carries that MonitorId or the owning view deregisters.
    /// </summary>
    private readonly ConcurrentDictionary<int, int> _monitorIdList = new();
    private readonly IAuthService _authService;

    public VmdcService(IWebApiClient webApiClient, INotificationService notificationService,
        IAuthZService authZService, IResourceService resourceService, ILoggerFactory loggerFactory,
        IAuthService authService)
    {
        _webApiClient = webApiClient;
        _notificationService = notificationService;
        _authZService = authZService;
        _logger = loggerFactory.GetSystemLogger(Modules.MonitoringModule);
        _authService = authService;

        // Configuration and command events are handled from construction onward, independent of
        // the resource stream.
        SubscribeNotifications();


        // For each non-null monitor list, the caches are rebuilt and this machine's monitors are
        // loaded before the list is published.
        resourceService.MonitorInfoStream.Where(s => s != null)
            .Subscribe(async v =>
            {
                try
                {
                    // The null-forgiving operator is backed by the Where filter above.
                    _allReportedMonitors = v!.Select(k => new MonitoringInfoWrapper(k)).ToList();
                    // Participants are the monitors with a GridId above -1.
                    _vmdcParticipants = v!.Where(g => g.GridId > -1).ToList();
                    // Awaited before publishing, so AllMachineSpecificMonitors and the claim map
                    // already reflect this list when subscribers react.
                    await LoadAllMachineMonitors();

                    // With no subscriber id yet, publishing waits for the first non-null
                    // SubscriptionStatus. Take(1) makes that a single delivery.
                    if (string.IsNullOrWhiteSpace(notificationService.SubscriberId))
                    {
                        _subscription = notificationService.SubscriptionStatus
                            .Where(s => s != null)
                            .Take(1)
                            .Subscribe(_ =>
                            {
                                _allMonitorSubject.OnNext(v);
                            });
                    }
                    else
                    {
                        _allMonitorSubject.OnNext(v);
                    }
                }
                catch (Exception ex)
                {
                    // The handler is an async lambda, so an exception escaping it would not be
                    // surfaced through the Rx pipeline; it is logged here instead.
                    _logger.Error("Error occurred while processing MonitorInfoStream in VMDC service", ex);
                }
            });
    }

    public IObservable<VmdcMessage> VmdcMessageStream => _messageSubject;

    public IObservable<List<MonitorInfoResponse>?> AllMonitorStream => _allMonitorSubject;

    public IObservable<MonitorInfoResponse?> SpecificMonitorStream => _specificMonitorSubject;

    /// <summary>
    /// Returns the live list, which later updates may replace or edit in place.
    /// </summary>
    public IReadOnlyList<MonitorInfoResponse> VmdcParticipants => _vmdcParticipants;

    /// <summary>
    /// Builds a new list on each read.
    /// </summary>
    public IReadOnlyList<MonitorInfoResponse> AllReportedMonitors =>
        _allReportedMonitors.Select(v => v.MonitorInfo).ToList();

    public IReadOnlyList<MonitoringInfoWrapper> AllMachineSpecificMonitors => _allMachineSpecificMonitors;

    /// <summary>
    /// Messages of type Command are broadcast directly. Anything else, including a null payload,
    /// runs on the thread pool: it is broadcast (null is skipped), and then the optional request is
    /// posted without pushing to SpecificMonitorStream.
    /// </summary>
    public async Task Notify(VmdcMessage payload, MonitorInfoRequest? monitorInfoRequest = null)
    {

        if (payload?.CommandType == CommandType.Command)
        {
            await NotifyClient(payload);
        }

        else {
            // The caller still awaits the Task.Run, so it waits for both steps; only the execution
            // context changes.
            await Task.Run(async () =>
            {
                await BroadcastNotifications(payload);

                if (monitorInfoRequest != null)
                {
                    await UpdateMonitoringState(monitorInfoRequest, false);
                }
            });
        }
    }

    private async Task NotifyClient(VmdcMessage payload)
    {
        await BroadcastNotifications(payload);
    }

    /// <summary>
    /// Wraps the message as a state payload: the id comes from VmdcPayload, the command gets a
    /// "TC_" prefix, and the whole message is serialized into ExtraData. The VMDCCommand handler
    /// later deserializes ExtraData back into a message.
    /// </summary>
    private async Task BroadcastNotifications(VmdcMessage? payload)
    {
        if (payload != null)
        {
            var vmdcStatePayload = new VmdcStatePayload()
            {
                AlarmMonitorId = payload.VmdcPayload.Id,
                Command = "TC_" + payload.VmdcCommand,
                ExtraData = payload.Serialize()
            };

            await SyncVmdcState(vmdcStatePayload);
        }
    }

    /// <summary>
    /// The public overload always pushes the server's answer to SpecificMonitorStream.
    /// </summary>
    public async Task<MonitorInfoResponse?> UpdateMonitoringState(MonitorInfoRequest monitorInfoRequest)
    {
        return await UpdateMonitoringState(monitorInfoRequest, true);
    }

    /// <summary>
    /// Requests without a DetachedViewId are logged and return null with no server call. Otherwise
    /// the caller's request object is updated in place with its name, extra data, primary flag and
    /// subscriber id before it is sent.
    /// </summary>
    private async Task<MonitorInfoResponse?> UpdateMonitoringState(MonitorInfoRequest monitorInfoRequest,
        bool notifyBack = false)
    {
        if (string.IsNullOrWhiteSpace(monitorInfoRequest.DetachedViewId))
        {
            _logger.Error("Request to 'UpdateMonitoringState' rejected due Empty DetachViewId...");
            return null;
        }

        monitorInfoRequest.Name = monitorInfoRequest.MonitorName;
        monitorInfoRequest.VmdcExtraData ??= new VmdcMonitorExtraData();
        // A missing window state counts as a non-primary monitor.
        monitorInfoRequest.VmdcExtraData.IsPrimaryMonitor = monitorInfoRequest.VmdcExtraData.GetWindowState()?.IsMainMonitor ?? false;
        monitorInfoRequest.VmdcExtraData.SubscriberId = _notificationService.SubscriberId;

        MonitorInfoResponse? resp = null;

        // A JSON round trip produces a separate object, so the posted request is not the caller's
        // instance.
        var monitorInfoReqClone =
            JsonConvert.DeserializeObject<MonitorInfoRequest>(JsonConvert.SerializeObject(monitorInfoRequest))!;

        List<MonitorInfoRequest> monitorInfoRequests = new() { monitorInfoReqClone };

        // Posted as a one-element list. Because of ConfigureAwait(false), the continuation,
        // including OnNext, may run on a pool thread.
        var response = await _webApiClient
            .PostAsync<List<MonitorInfoResponse>, List<MonitorInfoRequest>>(AlarmMonitoringApi, monitorInfoRequests,
                _cts.Token)
            .ConfigureAwait(false);

        // Only the first returned element is used; a null or empty answer yields null.
        if (response != null && response.Any())
        {
            resp = response[0];
        }

        // Pushes only when there is a response and the caller asked for notification.
        if (resp != null & notifyBack)
        {
            _specificMonitorSubject.OnNext(resp);
        }

        return resp;
    }

    public async Task LoadResources()
    {
        await GetVmdcMonitorInfo();
    }

    /// <summary>
    /// Drops the pending subscriber-id wait, clears the caches, views and reservations, and pushes
    /// null to every stream so subscribers can reset.
    /// </summary>
    public void ClearResources()
    {
        _subscription?.Dispose();

        _vmdcParticipants.Clear();
        _allReportedMonitors.Clear();

        _messageSubject.OnNext(null);
        _specificMonitorSubject.OnNext(null);
        _allMonitorSubject.OnNext(null);
        _monitorIdMap.Clear();
        _monitorIdList.Clear();
        _monitorViewList.Clear();
    }

    /// <summary>
    /// A null response leaves all state unchanged. When VMDC restrictions apply, only server
    /// monitors whose Id is already in the cached list are kept. For example, a cache holding A and
    /// B plus a server answer of A and C leaves only A.
    /// </summary>
    private async Task GetVmdcMonitorInfo()
    {
        var response = await _webApiClient
            .GetAsync<List<MonitorInfoResponse>>(VmdcMonitoringApi, CancellationToken.None)
            .ConfigureAwait(false);

        if (response != null)
        {
            _allReportedMonitors = _authZService.ApplyVmdcRestrictions
                ? response.Where(v => _allReportedMonitors.Any(a => a.MonitorInfo.Id == v.Id))
                    .Select(k => new MonitoringInfoWrapper(k)).ToList()
                : response.Select(k => new MonitoringInfoWrapper(k)).ToList();

            // Participants are rebuilt here from GridId other than -1.
            _vmdcParticipants = _allReportedMonitors.Where(x => x.MonitorInfo.GridId != -1).Select(v => v.MonitorInfo)
                .ToList();

            _allMonitorSubject.OnNext(_allReportedMonitors.Select(k => k.MonitorInfo).ToList());
        }
    }

    /// <summary>
    /// Fetches every monitor, keeps those whose ClientMachineName matches this machine ignoring
    /// case, and marks one as user-entitled when the same Id is also among the reported monitors
    /// for this machine. It then rebuilds the claim map. Failures are logged and leave the previous
    /// lists.
    /// </summary>
    private async Task LoadAllMachineMonitors()
    {
        try
        {
            var response = await _webApiClient
                .GetAsync<List<MonitorInfoResponse>>(VmdcMonitoringApi, CancellationToken.None)
                .ConfigureAwait(false);

            if (response != null)
            {
                _allMachineSpecificMonitors = response
                    .Where(v => _machineName.EqualsIgnoreCase(v.ClientMachineName))
                    .Select(v => new MonitoringInfoWrapper(v)).ToList();

                _allReportedMonitors
                    .Where(v => _machineName.EqualsIgnoreCase(v.MonitorInfo?.ClientMachineName)).ToList()
                    .ForEach(e =>
                    {
                        var monitor = _allMachineSpecificMonitors.FirstOrDefault(v => v.MonitorInfo?.Id == e.MonitorInfo.Id);
                        if (monitor != null)
                        {
                            monitor.IsUserEntitled = true;
                        }
                    });

                ResetMonitorIdMap();
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Error occurred in LoadAllMachineMonitors in VMDC service", ex);
        }
    }

    /// <summary>
    /// Under the shared lock, monitors whose DetachedViewId equals a registered view's ViewId
    /// string are added as claimed, and every other machine monitor is added as free. For example,
    /// monitors M1 on view "v1" and M2 on "v2" with only v1 registered give {M1: true, M2: false}.
    /// A rebuild discards claims made by GetNextMonitoringInfo for monitors that have no registered
    /// view.
    /// </summary>
    private void ResetMonitorIdMap()
    {
        lock (this)
        {
            _monitorIdMap.Clear();

            _monitorViewList.ForEach(v =>
            {
                var key = _allMachineSpecificMonitors.FirstOrDefault(k => v.ViewId.ToString() == k.MonitorInfo.DetachedViewId);

                if (key != null)
                {
                    _monitorIdMap.TryAdd(key, true);
                }
            });

            _allMachineSpecificMonitors.ForEach(v =>
            {
                if (!_monitorViewList.Any(k => k.ViewId.ToString() == v.MonitorInfo.DetachedViewId))
                {
                    _monitorIdMap.TryAdd(v, false);
                }
            });
        }
    }

    /// <summary>
    /// Reads the event's string value as JSON and converts its "Data" object into a monitor
    /// response. An empty value or a Data that is not an object gives null; parse errors are logged
    /// and also give null.
    /// </summary>
    public MonitorInfoResponse? GetResponseFromEventPayload(SystemEvent v)
    {
        try
        {
            var evtPayload = v.GetObject()?.Value;

            if (!string.IsNullOrWhiteSpace(evtPayload))
            {
                if (JObject.Parse(evtPayload).GetValue("Data") is JObject payload)
                {
                    return payload.ToObject<MonitorInfoResponse>();
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Error($"Error parsing event payload: {ex.Message} in VmdcService", ex);
        }

        return null;
    }

    private void SubscribeNotifications()
    {
        // Only configuration events whose source is an alarm monitor are handled. Deletes return
        // early; new entries are added and then fall through to the update step.
        _notificationService.Subscribe(EventType.Configuration, true)
            .Where(v => v.SourceType == SourceType.AlarmMonitor)
            .Subscribe(v =>
            {
                var resp = GetResponseFromEventPayload(v);

                // Removes the monitor by SourceId from the participants, the reported list and
                // this machine's list, publishes the reduced list, and rebuilds the claim map only
                // if this machine's list actually shrank.
                if (v.Operation == EventOperation.Deleted)
                {
                    _vmdcParticipants = _vmdcParticipants?.Where(d => d.Id != v.SourceId.ToString()).ToList();
                    _allReportedMonitors = _allReportedMonitors?.Where(d => d.MonitorInfo.Id != v.SourceId.ToString())
                        .ToList() ?? new List<MonitoringInfoWrapper>();

                    _allMonitorSubject.OnNext(_allReportedMonitors.Select(k => k.MonitorInfo).ToList());

                    var prevCount = _allMachineSpecificMonitors.Count;

                    _allMachineSpecificMonitors =
                        _allMachineSpecificMonitors.Where(d => d.MonitorInfo.Id != v.SourceId.ToString()).ToList();

                    if (_allMachineSpecificMonitors.Count != prevCount)
                    {
                        ResetMonitorIdMap();
                    }

                    UpdateParticipantChange();

                    return;
                }

                if (v.Operation == EventOperation.New)
                {
                    // Accepted when restrictions are off or the monitor belongs to this machine.
                    if (!_authZService.ApplyVmdcRestrictions || resp?.ClientMachineName == _machineName)
                    {
                        var cliMonitorInfoWrapper = new MonitoringInfoWrapper(resp);
                        _allReportedMonitors.Add(cliMonitorInfoWrapper);

                        if (resp?.ClientMachineName == _machineName)
                        {
                            _allMachineSpecificMonitors.Add(cliMonitorInfoWrapper);

                            if (resp?.MonitorId != null)
                            {
                                // The server now carries this id, so its local reservation is
                                // released.
                                _monitorIdList.TryRemove(resp.MonitorId.Value, out _);
                            }
                            ResetMonitorIdMap();
                        }

                        _allMonitorSubject.OnNext(_allReportedMonitors.Select(k => k.MonitorInfo).ToList());
                    }
                }

                // Also runs for operations other than New and Deleted. Matching cached entries get
                // the new response; reported matches also reconcile the participants, and this
                // machine's matches are pushed to SpecificMonitorStream.
                if (resp != null)
                {
                    var monitor = _allReportedMonitors.FirstOrDefault(a => a.MonitorInfo.Id == resp.Id);
                    if (monitor != null)
                    {
                        monitor.MonitorInfo = resp;
                        UpdateParticipantChange(resp);
                    }

                    var specificMonitor = _allMachineSpecificMonitors.FirstOrDefault(a => a.MonitorInfo.Id == resp.Id);
                    if (specificMonitor != null)
                    {
                        specificMonitor.MonitorInfo = resp;

                        _specificMonitorSubject.OnNext(resp);
                    }
                }
            });

        // Rebuilds a VmdcState from each command event. If ExtraData deserializes to a message
        // with a CommandType, that message is republished; otherwise the state's undo command is
        // published, if it has one.
        _notificationService.Subscribe(EventType.VMDCCommand, true).Subscribe(v =>
        {
            try
            {
                var state = VmdcVmsRescuer.GetStatePayload(v.GetObject()?.Value);
                if (state != null)
                {
                    var pl = state.ExtraData?.DeSerialize();

                    if (pl?.CommandType != null)
                    {
                        _messageSubject.OnNext(pl);
                    }
                    else
                    {
                        VmdcMessage? undoCom = state.GetUndoCommand();
                        if (undoCom != null)
                        {
                            _messageSubject.OnNext(undoCom);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred in SubscribeNotifications in VMDC service", ex);
            }
        });
    }

    /// <summary>
    /// Sends ParticipantsUpdated as a notification with a copy of the participants, so later list
    /// edits do not reach subscribers' payloads.
    /// </summary>
    private void UpdateParticipantChange()
    {
        var message = new VmdcMessage
        {
            VmdcCommand = VmdcCommands.ParticipantsUpdated,
            CommandType = CommandType.Notification,
            VmdcPayload = new VmdcParticipantsPayload()
            {
                ParticipantList = _vmdcParticipants.ToList()
            }
        };

        _messageSubject.OnNext(message);
    }

    /// <summary>
    /// Builds one request per registered view for the layout and posts them in a single call,
    /// returning the server's list.
    /// </summary>
    public async Task<List<MonitorInfoResponse>?> SyncMonitorIds(string layoutId)
    {
        const string endpoint = AlarmMonitoringApi;

        var viewList = _monitorViewList.Select(v => v.GetMonitorInfo(layoutId)).ToList();

        return await _webApiClient
            .PostAsync<List<MonitorInfoResponse>, List<MonitorInfoRequest>>(endpoint, viewList, CancellationToken.None)
            .ConfigureAwait(false);
    }

    public async Task<bool> DeleteMonitor(string id)
    {
        // The monitor id is appended to the alarm monitoring path.
        var endpoint = $"{AlarmMonitoringApi}/{id}";

        return await _webApiClient.DeleteAsync(endpoint, CancellationToken.None).ConfigureAwait(false);
    }

    /// <summary>
    /// Ignored unless logged in; a view whose Id is already registered is not added again.
    /// </summary>
    public void RegisterMonitorView(IMonitorView monitorView)
    {
        if (_authService.IsLoggedIn)
        {
            if (_monitorViewList.All(v => v.Id != monitorView.Id))
            {
                _monitorViewList.Add(monitorView);
            }
        }
    }

    /// <summary>
    /// Releases the view's reserved id and rebuilds the map, so a monitor held only by this view
    /// becomes free.
    /// </summary>
    public void DeRegisterMonitorView(IMonitorView monitorView)
    {
        _monitorViewList.Remove(monitorView);

        _monitorIdList.TryRemove(monitorView.MonitorId, out _);

        ResetMonitorIdMap();
    }

    /// <summary>
    /// Reconciles one response into the participant list in place, since participants aliases
    /// _vmdcParticipants. A present entry with GridId -1 is removed; a present entry whose
    /// MonitorId, name (ignoring case) or GridId differs is updated; an absent one with GridId
    /// other than -1 is added. For example, participant "7" arriving with GridId -1 is removed and
    /// ParticipantsUpdated is sent.
    /// </summary>
    private void UpdateParticipantChange(MonitorInfoResponse monitorInfoResponse)
    {
        var entryUpdated = false;
        var participants = _vmdcParticipants;

        var info = participants.FirstOrDefault(d => d.Id == monitorInfoResponse.Id);

        if (info != null)
        {
            if (monitorInfoResponse.GridId == -1)
            {
                participants.Remove(info);
                entryUpdated = true;
            }
            else
            {
                if (info.MonitorId != monitorInfoResponse.MonitorId ||
                    !info.MonitorName.EqualsIgnoreCase(monitorInfoResponse.MonitorName) ||
                    info.GridId != monitorInfoResponse.GridId)
                {
                    info.MonitorId = monitorInfoResponse.MonitorId;
                    info.MonitorName = monitorInfoResponse.MonitorName;
                    info.GridId = monitorInfoResponse.GridId;
                    entryUpdated = true;
                }
            }
        }
        else
        {
            if (monitorInfoResponse.GridId != -1)
            {
                participants.Add(monitorInfoResponse);
                entryUpdated = true;
            }
        }

        if (entryUpdated)
        {
            UpdateParticipantChange();
        }
    }

    public bool QueryAlarmView()
    {
        return _monitorViewList.Any(v => v.IsAlarmView);
    }

    public bool IsOfflineTargetMonitor(string monitorId)
    {
        // "alarm_monitor" matches ignoring case and is true when any machine monitor is enabled
        // and flagged deleted in its extra data.
        if (string.Equals(monitorId, "alarm_monitor", StringComparison.OrdinalIgnoreCase))
        {
            return AllMachineSpecificMonitors.Any(v => v.MonitorInfo.IsEnable && v.MonitorInfo.VmdcExtraData.Isdeleted);
        }

        // A positive numeric id is offline when no registered view shows that MonitorId; for
        // example "3" with views on 1 and 2 gives true. Zero, negative or non-numeric ids give
        // false.
        if (int.TryParse(monitorId, out var mId))
        {
            if (mId <= 0)
            {
                return false;
            }

            return !_monitorViewList.Any(v => v.MonitorInfoResponse?.MonitorId == mId);
        }

        return false;
    }

    /// <summary>
    /// A monitor known to the server is preferred. Failing that, and if autoGenerate is set, a
    /// freshly reserved id is returned with GridId -1, so it is not a participant; with
    /// autoGenerate off the result is null.
    /// </summary>
    public MonitorInfoResponse? GetNextMonitoringInfo(bool isMainMonitor = false, bool autoGenerate = true)
    {
        lock (this)
        {
            var response = GetIdByServerData(isMainMonitor);

            if (response != null || !autoGenerate)
            {
                return response;
            }

            var nextMonitor = GetNextMonitor();

            return new MonitorInfoResponse()
            {
                MonitorId = nextMonitor,
                GridId = -1
            };
        }
    }

    /// <summary>
    /// Returns the smallest positive id that is neither a MonitorId of this machine's monitors nor
    /// already reserved, and reserves it. For example, existing 1, 2 and 4 with 3 reserved give 5.
    /// </summary>
    public int GetNextMonitor()
    {
        lock (this)
        {
            var existents = _allMachineSpecificMonitors.Select(v => v.MonitorInfo.MonitorId)
                .Distinct().OrderBy(v => v).ToList();

            var monitorId = 0;

            for (var i = 1; i <= int.MaxValue; i++)
            {
                if (!existents.Any(v => v == i) && !_monitorIdList.Any(v => v.Key == i))
                {
                    monitorId = i;
                    _monitorIdList.TryAdd(monitorId, monitorId);
                    break;
                }
            }

            return monitorId;
        }
    }

    /// <summary>
    /// Candidates are ordered user-entitled first, then by ascending MonitorId. A non-main request
    /// takes the first unclaimed monitor that is not a main window; a main request takes the first
    /// main-window monitor whether claimed or not. The chosen monitor is marked claimed. A default
    /// pair with a null Key means there was no match.
    /// </summary>
    private MonitorInfoResponse? GetIdByServerData(
        bool isMainMonitor = false)
    {
        var monitor = _monitorIdMap
            .OrderBy(v => v.Key.IsUserEntitled ? 0 : 1).ThenBy(v => v.Key.MonitorInfo.MonitorId)
            .FirstOrDefault(kv =>
            {
                if (!isMainMonitor)
                {
                    return !kv.Value &&
                           ((kv.Key.MonitorInfo.VmdcExtraData.GetWindowState()?.IsMainMonitor ?? false) == false);
                }

                return ((kv.Key.MonitorInfo.VmdcExtraData.GetWindowState()?.IsMainMonitor ?? false));

            });

        if (monitor.Key != null)
        {
            _monitorIdMap[monitor.Key] = true;
            return monitor.Key.MonitorInfo;
        }

        return null;
    }

    /// <summary>
    /// Takes the unclaimed monitor with this exact Id and marks it claimed; otherwise returns null.
    /// </summary>
    public MonitorInfoResponse? GetNextMonitoringInfo(string id)
    {
        lock (this)
        {
            var monitor = _monitorIdMap.FirstOrDefault(kv => !kv.Value && kv.Key.MonitorInfo.Id == id);

            if (monitor.Key != null)
            {
                _monitorIdMap[monitor.Key] = true;
                return monitor.Key.MonitorInfo;
            }
        }

        return null;
    }

    public async Task SyncVmdcState(VmdcStatePayload payload)
    {
        // Posts the state to the VMDC command endpoint; the returned string is not used.
        const string endpoint = "/AppServer/api/v1/alarmmonitoring/vmdccommand";

        await _webApiClient.PostAsync<string, VmdcStatePayload>(endpoint, payload, _cts.Token)
            .ConfigureAwait(false);
    }
}
