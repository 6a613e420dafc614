/*
 * Turns platform system events into dashboard health state. Each stream registered through
 * ConfigureEventSubscription is transformed on its own background thread into a NotificationModel.
 * The model either records an active warning or error, keyed by event and source, or removes that
 * entry when the event reports recovery. Active entries are grouped by resource category and
 * pushed to subscribers created by SubscribeHealthStatus. Every transformed model also feeds a
 * 2-second sample that publishes one overall Error, Warning or None state, while remote NVR
 * versions checked against the app server produce synthetic NvrVersionNewer events and a logout
 * clears the recorded warnings, errors and disk data.
 */
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Newtonsoft.Json;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Common;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.Services
{
    /// <summary>
    /// Holds all state in memory; a logout resets only part of it, leaving category subjects and
    /// the NVR list in place.
    /// </summary>
    public class DashboardNotificationService : IDashboardNotificationService
    {
        private readonly INotificationService _notificationService;
        /// <summary>
        /// Replays the latest overall state to late subscribers; fed by the sampled _notif pipeline
        /// and reset to None on logout.
        /// </summary>
        private readonly ReplaySubject<WarningType> _dashboardEvents = new ReplaySubject<WarningType>(1);
        private readonly Subject<SystemEvent> _logoutstream = new Subject<SystemEvent>();
        private readonly Subject<SystemEvent> _internetGatewayStream = new Subject<SystemEvent>();
        /// <summary>
        /// Unbounded replay, so NvrVersionNewer events raised before RegisterNotification
        /// subscribes here, for example from an NvrStream that emits on subscription, are still
        /// delivered; every event raised stays buffered.
        /// </summary>
        private readonly ReplaySubject<SystemEvent> NvrVersionStream = new ReplaySubject<SystemEvent>();
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private readonly ReplaySubject<List<WarningType>> _dashboardHealthInfo = new ReplaySubject<List<WarningType>>(1);
        /// <summary>
        /// Filled once by MapResourceCategory before any event subscription is set up, and only
        /// read afterwards.
        /// </summary>
        private readonly Dictionary<SourceType, ResourceCategory> _sourceTypeMap = new Dictionary<SourceType, ResourceCategory>();
        private readonly Dictionary<EventType, ResourceCategory> _eventTypeMap = new Dictionary<EventType, ResourceCategory>();
        /// <summary>
        /// Latest unavailable-recording-disk details per origin id, replaced on each matching event
        /// and cleared on logout.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, RecordingHDD> _recordingHDDData = new ConcurrentDictionary<Guid, RecordingHDD>();
        /// <summary>
        /// Keys are EventSourceKey values of active warnings; only the presence of a key matters,
        /// and the stored value is not read.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _warningSet = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Counterpart of _warningSet for errors; any entry here makes the sampled overall state
        /// Error, whatever warnings exist.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _errorSet = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Created lazily by SubscribeHealthStatus; a model whose category has no entry here is not
        /// published per category, only to _notif.
        /// </summary>
        private readonly ConcurrentDictionary<ResourceCategory, ReplaySubject<NotificationPayload>> _categoryStreamMap = new ConcurrentDictionary<ResourceCategory, ReplaySubject<NotificationPayload>>();
        /// <summary>
        /// Active models per source id, then per EventSourceKey, so one source can hold several
        /// different active events at once.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ConcurrentDictionary<string, NotificationModel>> _resourceErrorWarningMap = new ConcurrentDictionary<Guid, ConcurrentDictionary<string, NotificationModel>>();
        /// <summary>
        /// Each transformed model passes through here only to trigger the sampled recomputation of
        /// the overall state; the model's content is not read.
        /// </summary>
        private readonly Subject<NotificationModel> _notif = new Subject<NotificationModel>();
        /// <summary>
        /// Previous login status, kept so the reset runs only on a logged-in to logged-out
        /// transition.
        /// </summary>
        private bool _isLoggedIn;
        /// <summary>
        /// Only remote servers; replaced as a whole on each NvrStream value and read by Transformer
        /// from the event threads.
        /// </summary>
        private List<Nvr> _nvrList = new List<Nvr>();
        private AppServerInfo _appServerInfo;

        /// <summary>
        /// Subscriptions start during construction and all go into _disposables, so the maps must
        /// be filled before RegisterNotification begins transforming events.
        /// </summary>
        public DashboardNotificationService(INotificationService notificationService, IAuthService authService, IResourceService resourceService, IAppVersionHandler appVersionHandler)
        {
            _notificationService = notificationService;
            // Cached for ProcessIsNvrVersionNewer; null values are skipped, so a known version is
            // never replaced by null.
            _disposables.Add(appVersionHandler.AppServerInfoStream.Where(v => v != null).Subscribe(v => { _appServerInfo = v; }));
            _disposables.Add(authService.LoginStatusStream.Subscribe(v =>
            {
                // Acts only when going from logged in to logged out, so an initial false or
                // repeated false values do nothing.
                if (!v && _isLoggedIn)
                {
                    _dashboardEvents.OnNext(WarningType.None);
                    _recordingHDDData.Clear();
                    _resourceErrorWarningMap.Clear();
                    _errorSet.Clear();
                    _warningSet.Clear();
                }
                _isLoggedIn = v;
            }));

            // Only remote-subtype servers are kept, and each new list triggers a fresh version
            // check against the app server.
            _disposables.Add(resourceService.NvrStream.Select(s => s.Where(v => v.ServerSubType == ServerSubType.Remote).ToList()).Subscribe(v =>
            {
                _nvrList = v.ToList();
                // If the app server info has not arrived yet, this check does nothing and is only
                // retried when the NVR list changes again.
                ProcessIsNvrVersionNewer();
            }));

            // Both maps must be filled before RegisterNotification starts transforming events.
            MapResourceCategory();
            RegisterNotification();

            // Sample emits at most once per 2000 ms, and only if a model arrived in that window,
            // so a burst of events gives one recomputation from the current sets. Errors take
            // precedence over warnings, and with both sets empty the state returns to None.
            _disposables.Add(_notif.Sample(TimeSpan.FromMilliseconds(2000)).Subscribe(v =>
            {
                if (_errorSet.Any())
                {
                    _dashboardEvents.OnNext(WarningType.Error);
                    return;
                }

                if (_warningSet.Any())
                {
                    _dashboardEvents.OnNext(WarningType.Warning);
                    return;
                }

                _dashboardEvents.OnNext(WarningType.None);
            }));

            _disposables.Add(_notificationService.Subscribe(EventType.RecordingHDMIsUnavailable, true).Subscribe(v =>
            {
                // The event carries a JSON payload; a missing object, or one that deserializes to
                // null, is ignored.
                var hdd = v.GetObject();
                if (hdd is null)
                {
                    return;
                }
                var recordingHDDData = JsonConvert.DeserializeObject<RecordingHDD>(hdd.Value);
                if (recordingHDDData is null)
                {
                    return;
                }
                // Stored only when the payload names this event type, compared case-insensitively;
                // a newer entry for the same origin overwrites the old one.
                if (EventType.RecordingHDMIsUnavailable.ToString().EqualsIgnoreCase(recordingHDDData.Name))
                {
                    _recordingHDDData.AddOrUpdate(v.OriginId, recordingHDDData, (k, o) => recordingHDDData);
                }
            }));

            _disposables.Add(_notificationService.Subscribe(EventType.User, true).Subscribe(v =>
            {
                // Forwarded unchanged; subscribers of LogoutEventStream decide what a user event
                // means.
                _logoutstream.OnNext(v);
            }));

            // The same event type is also registered in RegisterNotification for health tracking;
            // this subscription only relays gateway events to InternetGatewayUpdateStream.
            _disposables.Add(_notificationService.Subscribe(EventType.GatewayBgChange, true).Where(v => v.SourceType == SourceType.CliqGateway).Subscribe(v =>
            {
               _internetGatewayStream.OnNext(v);
            }));
        }

        /// <summary>
        /// Raises one synthetic NvrVersionNewer event per remote NVR whose version is above the app
        /// server's; these re-enter the normal pipeline through NvrVersionStream, where
        /// IsErrorOrWarning treats them as active. Repeats on later NvrStream updates share the key
        /// of event type plus NVR id, so they overwrite the same entry.
        /// </summary>
        private void ProcessIsNvrVersionNewer()
        {
            var appServerVersion = _appServerInfo?.SystemVersion;
            if (appServerVersion is not null)
            {
                _nvrList.Where(v => IsVersionNewer(v.Version, appServerVersion)).ToList().ForEach(v =>
                {
                    var systemEvent = new SystemEvent
                    {
                        EventType = EventType.NvrVersionNewer,
                        SourceId = v.Id,
                        SourceType = SourceType.NVR
                    };
                    NvrVersionStream.OnNext(systemEvent);
                });
            }
        }

        /// <summary>
        /// False when the NVR version string does not parse. Only a CompareTo result of exactly 1
        /// counts as newer, so equal versions give false.
        /// </summary>
        private bool IsVersionNewer(string version, VersionInfo appServerVersion)
        {
            if (VersionInfo.TryParse(version, out var nvrVersion))
            {
                return nvrVersion?.CompareTo(appServerVersion) == 1;
            }
            return false;
        }

        /// <summary>
        /// Returns null when no disk data was recorded for the id, which is also the case after a
        /// logout.
        /// </summary>
        public RecordingHDD GetRecordingHdd(Guid nvrId)
        {
            _recordingHDDData.TryGetValue(nvrId, out var v);
            return v;
        }

        public IObservable<WarningType> DashboardEvents => _dashboardEvents;

        public IObservable<SystemEvent> LogoutEventStream => _logoutstream;

        public IObservable<List<WarningType>> DashboardHealthInfo => _dashboardHealthInfo;
        public IObservable<SystemEvent> InternetGatewayUpdateStream => _internetGatewayStream;

        /// <summary>
        /// Source-type categories come first; Transformer falls back to the enum default for
        /// unmapped types, and the event-type map can override the result.
        /// </summary>
        private void MapResourceCategory()
        {
            _sourceTypeMap[SourceType.NVR] = ResourceCategory.NVR;
            _sourceTypeMap[SourceType.ITRCamera] = ResourceCategory.Camera;
            _sourceTypeMap[SourceType.V700Camera] = ResourceCategory.Camera;
            _sourceTypeMap[SourceType.LegacyCamera] = ResourceCategory.Camera;
            _sourceTypeMap[SourceType.NvrCamera] = ResourceCategory.Camera;
            _sourceTypeMap[SourceType.RemoteServer] = ResourceCategory.NVR;
            _sourceTypeMap[SourceType.ServerLicense] = ResourceCategory.NVR;
            _sourceTypeMap[SourceType.CliqGateway] = ResourceCategory.Gateway;
            _sourceTypeMap[SourceType.CliqCloudManagementConsole] = ResourceCategory.AppServer;
            _sourceTypeMap[SourceType.SqlDatabase] = ResourceCategory.AppServer;
            _sourceTypeMap[SourceType.ServerPerformanceCounter] = ResourceCategory.AppServer;
            _sourceTypeMap[SourceType.ServerSettings] = ResourceCategory.AppServer;
            _sourceTypeMap[SourceType.AppServerMachine] = ResourceCategory.NVR;
            _sourceTypeMap[SourceType.System] = ResourceCategory.AppServer;
            // Replaces the NVR value set for RemoteServer above, so RemoteServer events fall under
            // AppServer and skip Transformer's NVR-list check.
            _sourceTypeMap[SourceType.RemoteServer] = ResourceCategory.AppServer;

            // Event-type categories, which Transformer applies over the source-type category for
            // every source except ServerPerformanceCounter.
            _eventTypeMap[EventType.SecurityGroupIsOffline] = ResourceCategory.Security;
            _eventTypeMap[EventType.SecurityGroupLostEssentialResource] = ResourceCategory.Security;
            _eventTypeMap[EventType.SecurityGroupHasBeenDisarmed] = ResourceCategory.Security;
            _eventTypeMap[EventType.SecurityGroupHasBeenDisarmedTo] = ResourceCategory.Security;
            _eventTypeMap[EventType.SecurityGroupIsOnline] = ResourceCategory.Security;
            _eventTypeMap[EventType.SecurityGroupHasBeenArmed] = ResourceCategory.Security;
            _eventTypeMap[EventType.SecurityGroupEssentialResourcesAreOnline] = ResourceCategory.Security;
            // The user and device alerts that the cyber-security health tabs list.
            _eventTypeMap[EventType.DefaultUserPasswordAlert] = ResourceCategory.Security;
            _eventTypeMap[EventType.DuplicateLoginAlert] = ResourceCategory.Security;
            _eventTypeMap[EventType.LoginFailAlert] = ResourceCategory.Security;
            _eventTypeMap[EventType.AccessViolationAlert] = ResourceCategory.Security;
            _eventTypeMap[EventType.DefaultDevicePasswordAlert] = ResourceCategory.Security;
            _eventTypeMap[EventType.DefaultDevicePasswordRemove] = ResourceCategory.Security;
        }

        /// <summary>
        /// Each call creates its own EventLoopScheduler with a dedicated background thread. Events
        /// of one stream are handled in order, but different streams run in parallel, which is why
        /// the shared maps are concurrent. Transformer updates the maps and sets on that thread
        /// before _notif is signalled.
        /// </summary>
        private void ConfigureEventSubscription(IObservable<SystemEvent> eventStream, WarningType warningType = WarningType.Warning)
        {
            _disposables.Add(eventStream
                .ObserveOn(new EventLoopScheduler(ts => new Thread(ts) { IsBackground = true }))
                .Select(v => Transformer(v, warningType))
                .Where(k => k != null)
                .Subscribe(v =>
                {
                    if (_categoryStreamMap.TryGetValue(v.ResourceCategory, out var subject))
                    {
                        // A function rather than a list, so the receiver reads every currently
                        // active model of this category, across all sources, at the moment it
                        // calls it, not when the event arrived.
                        Func<List<NotificationModel>> eventEnumerable = () => _resourceErrorWarningMap.Values.SelectMany(k => k.Values.Where(l => l.ResourceCategory == v.ResourceCategory)).ToList();
                        var notificationPayload = new NotificationPayload()
                        {
                            NotificationModel = v,
                            NotificationModelList = eventEnumerable
                        };
                        subject.OnNext(notificationPayload);
                    }
                    // Signalled even when no category subject exists, so the overall state still
                    // updates.
                    _notif.OnNext(v);
                }));
        }
        /// <summary>
        /// Builds a NotificationModel and updates the active-entry maps as a side effect. It
        /// returns null, dropping the event, for NVR-category events from recorders not in the
        /// remote list and for NvrCamera events. Example: a CameraLinkFailed event in Failure state
        /// from an ITRCamera maps to Camera, is stored under "CameraLinkFailed_&lt;SourceId&gt;",
        /// and its key goes into _warningSet because that stream uses the default Warning.
        /// </summary>
        private NotificationModel Transformer(SystemEvent v, WarningType warningType)
        {
            _sourceTypeMap.TryGetValue(v.SourceType, out var resourceType);

            // Checked before the event-type override, so it uses the category from the source type
            // only.
            if (resourceType == ResourceCategory.NVR && _nvrList.All(n => n.Id != GetNvrId(v)))
            {
                return null;
            }
            if (resourceType == ResourceCategory.Camera && v.SourceType == SourceType.NvrCamera)
            {
                    return null;
            }
            // ServerPerformanceCounter sources always keep their source-type category.
            if (v.SourceType != SourceType.ServerPerformanceCounter && _eventTypeMap.TryGetValue(v.EventType, out var resourceCategory))
            {
                resourceType = resourceCategory;
            }
            // The per-source map is created on first use and kept, even when empty, until logout.
            if (!_resourceErrorWarningMap.TryGetValue(v.SourceId, out var map))
            {
                map = new ConcurrentDictionary<string, NotificationModel>();
                _resourceErrorWarningMap.TryAdd(v.SourceId, map);
            }
            var notificationModel = new NotificationModel
            {
                EventSourceKey = KeyGenerator(v)
            };

            // Active case: the model replaces any earlier one with the same key, and the key is
            // added to the set matching the stream's warning type.
            if (IsErrorOrWarning(v))
            {
                notificationModel.Id = v.SourceId;
                notificationModel.ResourceCategory = resourceType;
                notificationModel.SystemEvent = v;
                notificationModel.WarningType = warningType;
                map.AddOrUpdate(notificationModel.EventSourceKey, notificationModel, (o, e) => notificationModel);
                if (warningType == WarningType.Warning)
                {
                    _warningSet.TryAdd(notificationModel.EventSourceKey, warningType);
                }
                else if (warningType == WarningType.Error)
                {
                    _errorSet.TryAdd(notificationModel.EventSourceKey, warningType);
                }

            }
            else
            {
                // Recovery case: the model is sent on with WarningType None. Category and event
                // are set only when an active entry was actually removed; otherwise the category
                // stays at the enum default, and the model is published under that category only
                // if it has a subject.
                var key = notificationModel.EventSourceKey;
                notificationModel.WarningType = WarningType.None;
                if (map.TryRemove(key, out _))
                {
                    notificationModel.ResourceCategory = resourceType;
                    notificationModel.SystemEvent = v;
                }
                // Removed from both sets, whichever warning type raised the entry.
                _warningSet.TryRemove(key, out _);
                _errorSet.TryRemove(key, out _);
            }
            return notificationModel;
        }

        /// <summary>
        /// Finds the recorder that owns an event, trying in order the event's own id for NVR
        /// sources, a GUID in the second ExtraData entry, and the ServerId inside an
        /// ArchiveProgress payload.
        /// </summary>
        private Guid GetNvrId(SystemEvent v)
        {
            if (v.SourceType == SourceType.NVR)
            {
                return v.SourceId;
            }

            // When there is more than one ExtraData entry, the second one holds the recorder id.
            // A value that is not a GUID string is skipped.
            if (v.ExtraData?.Count() > 1 && Guid.TryParse(v.ExtraData[1].Value, out var extraNvrId))
            {
                return extraNvrId;
            }

            if (v.EventType == EventType.ArchiveProgress)
            {
                var archiveObject = v.GetObject();
                var data = archiveObject?.Value;
                if (data != null)
                {
                    var archiveJob = JsonConvert.DeserializeObject<ArchiveJob>(data);
                    if (archiveJob?.Name == "ArchiveJob" && archiveJob.Data != null)
                    {
                        // An archive job with no ServerId, or one that is not a GUID string, maps
                        // to Guid.Empty, which Transformer treats as an unknown recorder.
                        return Guid.TryParse(archiveJob.Data.ServerId, out var serverId)
                            ? serverId
                            : Guid.Empty;
                    }
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// The key is shared by the event that raises an entry and the one that clears it. Gateway
        /// events use the source type, so every event for one gateway shares
        /// "CliqGateway_&lt;id&gt;". Other events use the event type, e.g.
        /// "CameraLinkFailed_&lt;id&gt;", so only the same event type on the same source clears
        /// that entry.
        /// </summary>
        private string KeyGenerator(SystemEvent v)
        {
            if (v.SourceType == SourceType.CliqGateway)
            {
                return $"{v.SourceType}_{v.SourceId}";
            }

            return $"{v.EventType}_{v.SourceId}";
        }

        /// <summary>
        /// Streams default to Warning; those passed WarningType.Error feed _errorSet and turn the
        /// overall state to Error. The filters limit gateway changes to CliqGateway sources and
        /// device failures to legacy cameras.
        /// </summary>
        private void RegisterNotification()
        {
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.GatewayBgChange, true).Where(v => v.SourceType == SourceType.CliqGateway));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.CameraLinkFailed, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.CameraVideoNotReceivedWarning, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.NoVideoData, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.Congestion, true), WarningType.Error);
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.LocalDiskFull, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.RecordingError, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.FailoverNotSynced, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.FailoverSwitching, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.RemoteServerIsDown, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.RemoteServerError, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.RemoteServerIsOffline, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.RemoteCameraIsDisconnected, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.RemoteCameraError, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.RemoteCameraIsMaintenanceMode, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.HealthCheckError, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.ArchiveJobError, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.ArchiveDestUnavailable, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.GroupArchiveProgress, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.QueueingManagerIsNotRunning, true), WarningType.Error);
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.CameraLinkFailedStop, true), WarningType.Error);
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.SchedulerStartEventReport, true).Where(v => v != null));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.NvrVersionNewer, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.NvrVersionOlder, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.ServerSettingsCPUUsage, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.ServerSettingsRamUsage, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.StreamingIPChanged, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.LicenseExpired, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.PlaneStartEventReport, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.ServerShuttingDown, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.RremoteServicesDisconnected, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.DatabaseBackupFailed, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.DatabaseMemoryLimitExceeded, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.ArchiveProgress, true), WarningType.Error);
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.JmsConnectionClosed, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.VideoAIJobFailed, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.VideoAIJobStopped, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.SecurityGroupHasBeenArmed, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.SecurityGroupEssentialResourcesAreOnline, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.SecurityGroupLostEssentialResource, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.SecurityGroupHasBeenDisarmed, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.SecurityGroupHasBeenDisarmedTo, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.SecurityGroupIsOnline, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.SecurityGroupIsOffline, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.DefaultUserPasswordAlert, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.DuplicateLoginAlert, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.LoginFailAlert, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.AccessViolationAlert, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.DefaultDevicePasswordAlert, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.DefaultDevicePasswordRemove, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.QueueSystemPartition, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.SqlMemoryLimitExceeded, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.AppServerConnectivityFail, true));
            ConfigureEventSubscription(_notificationService.Subscribe(EventType.DeviceOperationalFailure, true).Where(v => v.SourceType == SourceType.LegacyCamera), WarningType.Error);
            //NVR Version Newer than AppServer
            ConfigureEventSubscription(NvrVersionStream);
        }

        /// <summary>
        /// Returns one shared ReplaySubject per category, created on first request, which replays
        /// the latest payload to later subscribers. Events transformed before a category's first
        /// request are not published to it, though the payload's list function still includes their
        /// active models.
        /// </summary>
        public IObservable<NotificationPayload> SubscribeHealthStatus(ResourceCategory resourceCategory)
        {
            if (!_categoryStreamMap.TryGetValue(resourceCategory, out var replaySubject))
            {
                replaySubject = new ReplaySubject<NotificationPayload>(1);
                _categoryStreamMap.TryAdd(resourceCategory, replaySubject);
            }
            return replaySubject;
        }

        /// <summary>
        /// Decides whether an event raises or clears its entry. A gateway deletion and
        /// LicenseExpired always clear. An ArchiveProgress whose payload parses as an "ArchiveJob"
        /// with data stays active until its status is "Completed"; otherwise it falls through to
        /// the state test. Synthetic NvrVersionNewer events from NVR sources are always active.
        /// </summary>
        private bool IsErrorOrWarning(SystemEvent systemEvent)
        {
            if (systemEvent.SourceType == SourceType.CliqGateway && systemEvent.Operation == EventOperation.Deleted)
            {
                return false;
            }

            if (systemEvent.EventType == EventType.ArchiveProgress)
            {
                var archiveObject = systemEvent.GetObject();
                var data = archiveObject?.Value;
                if (data != null)
                {
                    var archiveJob = JsonConvert.DeserializeObject<ArchiveJob>(data);
                    if (archiveJob is {Name: "ArchiveJob", Data: not null})
                    {
                        return archiveJob.Data.Status != "Completed";
                    }
                }
            }
            else if (systemEvent.EventType == EventType.LicenseExpired)
            {
                return false;
            }

            if (systemEvent.EventType == EventType.NvrVersionNewer && systemEvent.SourceType == SourceType.NVR)
            {
                return true;
            }

            // Failure, Warning and ActionRequired count on their own, while Down and Error count
            // only when the event carries an ErrorCode value; any other state clears.
            return 
                systemEvent.EventState == EventState.Failure
                || systemEvent.EventState == EventState.Warning
                || systemEvent.EventState == EventState.ActionRequired
                || (systemEvent.EventState is EventState.Down or EventState.Error && systemEvent.GetKeyValue("ErrorCode") != null);
        }
    }
}
