/*
 * Turns notification events into per-resource replay streams and applies configuration
 * notifications to the resources, streams, devices, groups and partners held by the resource
 * service. The constructor stores the latest server features and calls RegisterNotification, which
 * sends each event type through its filter, mostly onto Scheduler.Default, and then to a handler.
 * Status handlers push the event into a ReplaySubject kept in a dictionary keyed by source id. The
 * subject is created by whichever runs first, the handler or the matching Subscribe method, so a
 * subscriber that arrives late still gets the buffered value. Configuration events are batched
 * over 800 ms and split into delete, add and change passes, and these update the resource
 * service's lists and group tree. ClearResources disposes and empties the subject caches it names
 * and resets the microphone state.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Common;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Map;
using Dravavik.Common.Models.NVR;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Services
{
    /// <summary>
    /// Most handlers are observed on Scheduler.Default, so the subject caches are
    /// ConcurrentDictionary instances keyed by source, resource or NVR id and may be reached from
    /// more than one thread.
    /// </summary>
    public class ResourceNotificationService : IResourceNotificationService
    {
        /// <summary>
        /// Keyed by NVR id and holding the latest RedundantActive event. A subject created by
        /// SubscribeRnvrEvents starts with a null value, and NvrEventReceived reads a non-null
        /// value as a sign that a redundant-NVR event has arrived.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ReplaySubject<SystemEvent>> _rNvrUpdatesCache = new();

        /// <summary>
        /// Storage-settings events per NVR, with a buffer size of 1, so a new subscriber gets only
        /// the latest event.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ReplaySubject<SystemEvent>> _nvrStorageEventCache = new();

        /// <summary>
        /// Per-NVR version events fed by both UpgradeAvailable and Upgrade, so the single buffered
        /// event is whichever of the two arrived last.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ReplaySubject<SystemEvent>> _nvrVersionEventCache = new();

        /// <summary>
        /// DeviceStatus on/off events for NVR and Device sources, written by NvrEventReceived and
        /// read through SubscribeResourceEvents.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ReplaySubject<SystemEvent>> _nvrDeviceStatusCache = new();

        /// <summary>
        /// Both the handler and SubscribeNvrBackupRestoreEvents create these subjects without a
        /// buffer size, so each new subscriber gets every event since the subject was created.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ReplaySubject<SystemEvent>>
            _nvrBackupRestoreCache = new();

        /// <summary>
        /// Latest DeviceStatus event per internet gateway, buffer size 1.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ReplaySubject<SystemEvent>> _internetGatewayEventCache = new();

        /// <summary>
        /// External-listener events per source, with an unbounded replay buffer.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ReplaySubject<SystemEvent>> _externalEventsCache = new();

        /// <summary>
        /// System Shutdown events per source, with an unbounded replay buffer like the external
        /// events cache.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ReplaySubject<SystemEvent>> _systemEventsCache = new();

        /// <summary>
        /// Stream status per stream or resource id. The bool is true when NotifyNvrStreamChanged or
        /// NotifyNvrAudioStreamChanged pushes a stream change, with the serving server id as
        /// SourceId. It is false when NvrEventReceived or RNvrEventReceived forwards a status
        /// event.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ReplaySubject<Tuple<SystemEvent, bool>>> _nvrStreamCache = new();

        /// <summary>
        /// Device notifications keyed by device id. ProcessUnMappedDevices removes them once their
        /// id shows up among the resource models and forwards them to NotifyAddedDevices.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, DeviceNotification> _unMappedDeviceCache = new();

        /// <summary>
        /// Recording-interval state per source: true while the last RecordingInterval event was On.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ReplaySubject<bool>> _showRecordingCache = new();
        /// <summary>
        /// Two-way audio state per resource id. This same dictionary instance is what
        /// _micStatusStream publishes after every change, so subscribers hold a live view rather
        /// than a snapshot.
        /// </summary>
        private readonly Dictionary<Guid, TWAPayload> _micStatusDictionary = new();
        /// <summary>
        /// Built without a buffer size, so a new subscriber gets every past publication. Each one
        /// is the same dictionary reference in its current state.
        /// </summary>
        public ReplaySubject<IReadOnlyDictionary<Guid, TWAPayload>>
            _micStatusStream = new();

        private readonly IResourceService _resourceService;
        /// <summary>
        /// Name of the top-level folder in the group tree that holds resources belonging to no
        /// group. UpdateResourceGroupModel adds to it and the V2 group handlers add to or remove
        /// from it.
        /// </summary>
        private const string Ungrouped = "UNGROUPED";
        private readonly INotificationService _notificationService;
        private readonly ISystemLogger _logger;
        /// <summary>
        /// Replaced on each SupportedFeaturesStream value. HandleChanged reads it to choose between
        /// the V1 and V2 group-change formats.
        /// </summary>
        private ServerFeatures _serverFeatures;

        /// <summary>
        /// All subscriptions start here, so events reach the handlers as soon as the instance is
        /// built.
        /// </summary>
        public ResourceNotificationService(INotificationService notificationService, IResourceService resourceService,
            IAppVersionHandler appVersionHandler, ILoggerFactory loggerFactory)
        {
            _notificationService = notificationService;
            _resourceService = resourceService;
            // Keeps only the newest features value. It is read when each configuration batch is
            // handled, not captured once.
            appVersionHandler.SupportedFeaturesStream.Subscribe(v => { _serverFeatures = v; });
            // Each call to RegisterNotification adds another full set of subscriptions to the
            // notification and resource services.
            RegisterNotification();
            _logger = loggerFactory.GetSystemLogger("System");
        }

        /// <summary>
        /// Wires each event type to its handler. The filters keep source types apart: DeviceStatus
        /// from NVR or Device sources goes to NvrEventReceived, and DeviceStatus from internet
        /// gateways goes to InternetGatewayEventReceived.
        /// </summary>
        public void RegisterNotification()
        {
            // Buffer groups configuration events into 800 ms windows and Where drops empty
            // windows. A burst, such as an NVR arriving with its streams and resources, is then
            // handled as one list in which deletes run before adds and adds before changes.
            _notificationService.Subscribe(EventType.Configuration)
                .Buffer(TimeSpan.FromMilliseconds(800))
                .Where(buffer => buffer.Count > 0).Subscribe(v =>
                {
                    NotificationReceived(v.ToList());
                });

            // Only on/off-mode status from NVRs or devices passes here, moved onto
            // Scheduler.Default before NvrEventReceived runs.
            _notificationService.Subscribe(EventType.DeviceStatus).Where(v =>
                v.EventMode == EventMode.ONOFF &&
                v.SourceType is SourceType.NVR or SourceType.Device).ObserveOn(Scheduler.Default)
                .Subscribe(NvrEventReceived);
            
            // Storage-settings events count only when they are on/off mode and come from an NVR.
            _notificationService.Subscribe(EventType.NoStorageSettings).Where(v =>
                v.EventMode == EventMode.ONOFF && v.SourceType == SourceType.NVR)
                .ObserveOn(Scheduler.Default)
                .Subscribe(NvrStorageEventReceived);
            
            // UpgradeAvailable needs on/off mode, while the Upgrade subscription below accepts any
            // mode from an NVR. Both feed NvrVersionEventReceived.
            _notificationService.Subscribe(EventType.UpgradeAvailable).Where(v =>
                    v.EventMode == EventMode.ONOFF && v.SourceType == SourceType.NVR)
                .ObserveOn(Scheduler.Default)
                .Subscribe(NvrVersionEventReceived);
            
            _notificationService.Subscribe(EventType.Upgrade)
                .Where(v => v.SourceType == SourceType.NVR)
                .ObserveOn(Scheduler.Default).Subscribe(NvrVersionEventReceived);
            
            // The null check comes before reading EventMode, so a null event is filtered out here
            // instead of reaching RNvrEventReceived.
            _notificationService.Subscribe(EventType.RedundantActive).Where(v =>
                    v != null && v.EventMode == EventMode.ONOFF &&
                    v.SourceType == SourceType.NVR).ObserveOn(Scheduler.Default)
                .Subscribe(RNvrEventReceived);
            
            // RecordingInterval has no filter: every source's event updates the recording cache.
            _notificationService.Subscribe(EventType.RecordingInterval)
                .ObserveOn(Scheduler.Default)
                .Subscribe(RecordingIntervalStatusReceived);

            // Video stream updates from the resource service reuse the change notifier with
            // refreshData false, so grouping works on the pushed list instead of a fresh lookup.
            _resourceService.VideoStreamUpdates.Subscribe(v => NotifyNvrStreamChanged(v, false));

            _resourceService.AudioStreamUpdates.Subscribe(v => NotifyNvrAudioStreamChanged(v, false));

            // Digital input and relay output events only copy their state onto the matching
            // resource model. No subject cache is involved.
            _notificationService.Subscribe(EventType.DigitalInput).ObserveOn(Scheduler.Default)
                .Subscribe(DigitalInputStatusChanged);

            _notificationService.Subscribe(EventType.RelayOutput).ObserveOn(Scheduler.Default)
                .Subscribe(RelayOutputStatusChanged);

            // This second DeviceStatus subscription takes only internet gateway sources, in any
            // event mode.
            _notificationService.Subscribe(EventType.DeviceStatus)
                .Where(v => v.SourceType == SourceType.InternetGateway)
                .ObserveOn(Scheduler.Default).Subscribe(InternetGatewayEventReceived);

            _notificationService.Subscribe(EventType.ExternalEvent)
                .Where(v => v.SourceType == SourceType.ExternalEventListener)
                .ObserveOn(Scheduler.Default).Subscribe(ExternalEventsReceived);

            _notificationService.Subscribe(EventType.Shutdown)
                .Where(v => v.SourceType == SourceType.System)
                .ObserveOn(Scheduler.Default).Subscribe(SystemEventsReceived);

            _notificationService.Subscribe(EventType.BackupRestore)
                .Where(v => v.SourceType == SourceType.NVR)
                .ObserveOn(Scheduler.Default).Subscribe(NvrBackupRestoreEventsReceived);
            // Two-way audio events maintain _micStatusDictionary and republish it through
            // _micStatusStream.
            _notificationService.Subscribe(EventType.TWACommunication)
                .ObserveOn(Scheduler.Default)
                .Subscribe(OnMicStatusUpdates);

        }
        /// <summary>
        /// Each read of this property builds a new pipeline on the notification service. Events
        /// whose payload is not a valid ArchiveJob come out as null elements, not dropped ones.
        /// </summary>
        public IObservable<ArchiveJob> ArchiveJobStatusStream => _notificationService.Subscribe(EventType.ArchiveJobStatus).Select(ArchiveJobStatusReceived);


        /// <summary>
        /// Deserializes the event's JSON object and returns it only when Name is "ArchiveJob" and
        /// Data is present. A missing payload, a parse exception or a different name all give null.
        /// </summary>
        private ArchiveJob? ArchiveJobStatusReceived(SystemEvent obj)
        {
            var json = obj.GetObject()?.Value;
            if (json != null)
            {
                try
                {
                    var resData = JsonConvert.DeserializeObject<ArchiveJob>(json);
                    if (resData is { Name: "ArchiveJob", Data: not null })
                    {
                        return resData;
                    }
                }
                catch (Exception e)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// The TryGetValue then TryAdd pattern here matches SubscribeInternetGatewayEvents, so
        /// whichever side runs first creates the one-item subject and the other reuses it.
        /// </summary>
        private void InternetGatewayEventReceived(SystemEvent obj)
        {
            if (!_internetGatewayEventCache.TryGetValue(obj.SourceId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<SystemEvent>(1);
                _internetGatewayEventCache.TryAdd(obj.SourceId, replaySubject);
            }

            replaySubject.OnNext(obj);
        }

        /// <summary>
        /// Created without a buffer size, so every external event for this source is kept and
        /// replayed to later subscribers.
        /// </summary>
        private void ExternalEventsReceived(SystemEvent obj)
        {
            if (!_externalEventsCache.TryGetValue(obj.SourceId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<SystemEvent>();
                _externalEventsCache.TryAdd(obj.SourceId, replaySubject);
            }

            replaySubject.OnNext(obj);
        }

        /// <summary>
        /// Same unbounded get-or-create as the external events handler, but for Shutdown events
        /// from the system source.
        /// </summary>
        private void SystemEventsReceived(SystemEvent obj)
        {
            if (!_systemEventsCache.TryGetValue(obj.SourceId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<SystemEvent>();
                _systemEventsCache.TryAdd(obj.SourceId, replaySubject);
            }

            replaySubject.OnNext(obj);
        }

        /// <summary>
        /// Backup and restore events for an NVR, kept in full because the subject has no buffer
        /// size.
        /// </summary>
        private void NvrBackupRestoreEventsReceived(SystemEvent obj)
        {
            if (!_nvrBackupRestoreCache.TryGetValue(obj.SourceId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<SystemEvent>();
                _nvrBackupRestoreCache.TryAdd(obj.SourceId, replaySubject);
            }

            replaySubject.OnNext(obj);
        }

        /// <summary>
        /// Stores the latest storage event for the NVR. The subject is the one
        /// SubscribeNvrStorageEvents hands out unless UnSubscribeNvrStorageEvents has removed it
        /// since.
        /// </summary>
        private void NvrStorageEventReceived(SystemEvent obj)
        {
            if (!_nvrStorageEventCache.TryGetValue(obj.SourceId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<SystemEvent>(1);
                _nvrStorageEventCache.TryAdd(obj.SourceId, replaySubject);
            }

            replaySubject.OnNext(obj);
        }
        
        /// <summary>
        /// Shared by the UpgradeAvailable and Upgrade subscriptions. The one-item buffer keeps
        /// whichever arrived last.
        /// </summary>
        private void NvrVersionEventReceived(SystemEvent obj)
        {
            if (!_nvrVersionEventCache.TryGetValue(obj.SourceId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<SystemEvent>(1);
                _nvrVersionEventCache.TryAdd(obj.SourceId, replaySubject);
            }

            replaySubject.OnNext(obj);
        }
        /// <summary>
        /// Maps the event to a bool: On gives true and every other state gives false. For example,
        /// Off followed by On leaves true as the replayed value.
        /// </summary>
        private void RecordingIntervalStatusReceived(SystemEvent obj)
        {
            if (!_showRecordingCache.TryGetValue(obj.SourceId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<bool>(1);
                _showRecordingCache.TryAdd(obj.SourceId, replaySubject);
            }

            replaySubject.OnNext(obj.EventState == EventState.On);
        }

        /// <summary>
        /// An Off event removes the resource's entry. Any other state records the resource as
        /// having two-way audio enabled for the sending client. Both paths republish the same
        /// dictionary, even when Remove found nothing.
        /// </summary>
        private void OnMicStatusUpdates(SystemEvent obj)
        {
            var empty = obj.EventState == EventState.Off;
            // ClientId comes from the event's key/value data and is null when that key is absent.
            var clientId = obj.GetKeyValue("ClientId")?.Value;
            var resourceId = obj.SourceId;
            if (empty)
            {
                _micStatusDictionary.Remove(resourceId);
                _micStatusStream.OnNext(_micStatusDictionary);
                return;
            }

            var twaPayload = new TWAPayload()
            {
                ResourceId = resourceId,
                ClientId = clientId,
                IsTWAEnabled = true
            };
            // TryAdd keeps an existing entry. A second On for the same resource from another
            // client leaves the first client's ClientId in place until an Off removes it.
            _micStatusDictionary.TryAdd(obj.SourceId, twaPayload);
            _micStatusStream.OnNext(_micStatusDictionary);
        }

        /// <summary>
        /// Exposes the live dictionary, not a copy, so readers see later changes.
        /// </summary>
        public IReadOnlyDictionary<Guid, TWAPayload> MicStatusDictionary => _micStatusDictionary;

        public IObservable<IReadOnlyDictionary<Guid, TWAPayload>> MicStatusStream => _micStatusStream;

        /// <summary>
        /// Disposing a subject releases its current observers. Clearing the dictionary means the
        /// next Subscribe or handler call creates a fresh subject, so callers have to subscribe
        /// again after this. Version-event subjects are not in this list and keep replaying their
        /// last event.
        /// </summary>
        public void ClearResources()
        {
            ClearSubjects(_nvrStreamCache);
            ClearSubjects(_nvrStorageEventCache);
            ClearSubjects(_nvrDeviceStatusCache);
            ClearSubjects(_nvrBackupRestoreCache);
            ClearSubjects(_internetGatewayEventCache);
            ClearSubjects(_externalEventsCache);
            ClearSubjects(_systemEventsCache);
            ClearSubjects(_rNvrUpdatesCache);
            ClearSubjects(_showRecordingCache);
            // The mic dictionary is emptied in place and the same, now empty, instance is
            // published so subscribers see no active two-way audio.
            _micStatusDictionary.Clear();
            _micStatusStream.OnNext(_micStatusDictionary);
            _unMappedDeviceCache.Clear();
        }

        /// <summary>
        /// Disposes every subject before removing the entries, so no dictionary entry is left
        /// pointing to a disposed subject.
        /// </summary>
        private void ClearSubjects<T>(ConcurrentDictionary<Guid, ReplaySubject<T>> keyValues)
        {
            foreach (var keyValue in keyValues) keyValue.Value.Dispose();
            keyValues.Clear();
        }

        /// <summary>
        /// A subscriber that arrives before any RecordingInterval event gets nothing until the
        /// first one. After that it gets the latest on/off value on subscribe.
        /// </summary>
        public IObservable<bool> SubscribeToRecordingStatus(Guid id)
        {
            if (!_showRecordingCache.TryGetValue(id, out var replaySubject))
            {
                replaySubject = new ReplaySubject<bool>(1);
                _showRecordingCache.TryAdd(id, replaySubject);
            }

            return replaySubject;
        }

        /// <summary>
        /// Keyed by the stream source id, the same key NotifyNvrStreamChanged groups by.
        /// UpdateStreamStatus also pushes here, using resource ids.
        /// </summary>
        public IObservable<Tuple<SystemEvent, bool>> SubscribeNvrStreamUpdates(Guid sourceId)
        {
            if (!_nvrStreamCache.TryGetValue(sourceId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<Tuple<SystemEvent, bool>>(1);
                _nvrStreamCache.TryAdd(sourceId, replaySubject);
            }

            return replaySubject;
        }

        /// <summary>
        /// Get-or-create shared with NvrStorageEventReceived, so subscribing before the first event
        /// still receives it.
        /// </summary>
        public IObservable<SystemEvent> SubscribeNvrStorageEvents(Guid resourceId)
        {
            if (!_nvrStorageEventCache.TryGetValue(resourceId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<SystemEvent>(1);
                _nvrStorageEventCache.TryAdd(resourceId, replaySubject);
            }

            return replaySubject;
        }
        
        /// <summary>
        /// Returns the one-item subject fed by both upgrade event types for this NVR.
        /// </summary>
        public IObservable<SystemEvent> SubscribeNvrVersionEvents(Guid resourceId)
        {
            if (!_nvrVersionEventCache.TryGetValue(resourceId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<SystemEvent>(1);
                _nvrVersionEventCache.TryAdd(resourceId, replaySubject);
            }

            return replaySubject;
        }

        /// <summary>
        /// Removes the cache entry without disposing it. Existing subscribers keep the old subject
        /// but get nothing new, because the next event creates a fresh subject. Returns true only
        /// when an entry was present and removed.
        /// </summary>
        public bool UnSubscribeNvrStorageEvents(Guid resourceId)
        {
            var isRemoved = false;
            if (_nvrStorageEventCache.ContainsKey(resourceId))
            {
                isRemoved = _nvrStorageEventCache.TryRemove(resourceId, out _);
            }

            return isRemoved;
        }

        /// <summary>
        /// Gives the one-item gateway status subject for this id, creating it if no event has
        /// arrived yet.
        /// </summary>
        public IObservable<SystemEvent> SubscribeInternetGatewayEvents(Guid resourceId)
        {
            if (!_internetGatewayEventCache.TryGetValue(resourceId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<SystemEvent>(1);
                _internetGatewayEventCache.TryAdd(resourceId, replaySubject);
            }

            return replaySubject;
        }

        /// <summary>
        /// Removes the gateway subject without disposing it. The return value says whether an entry
        /// was removed.
        /// </summary>
        public bool UnSubscribeInternetGatewayEvents(Guid resourceId)
        {
            var isRemoved = false;
            if (_internetGatewayEventCache.ContainsKey(resourceId))
            {
                isRemoved = _internetGatewayEventCache.TryRemove(resourceId, out _);
            }

            return isRemoved;
        }

        /// <summary>
        /// Subjects created here also have no buffer size, so a subscriber gets every external
        /// event stored for the source.
        /// </summary>
        public IObservable<SystemEvent> SubscribeExternalEvents(Guid resourceId)
        {
            if (!_externalEventsCache.TryGetValue(resourceId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<SystemEvent>();
                _externalEventsCache.TryAdd(resourceId, replaySubject);
            }

            return replaySubject;
        }

        /// <summary>
        /// Returns the unbounded Shutdown-event subject for the id, creating it if needed.
        /// </summary>
        public IObservable<SystemEvent> SubscribeSystemEvents(Guid resourceId)
        {
            if (!_systemEventsCache.TryGetValue(resourceId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<SystemEvent>();
                _systemEventsCache.TryAdd(resourceId, replaySubject);
            }

            return replaySubject;
        }

        /// <summary>
        /// Removes the system-event subject without disposing it, so existing subscribers stop
        /// receiving events.
        /// </summary>
        public bool UnSubscribeSystemEvents(Guid resourceId)
        {
            var isRemoved = false;
            if (_systemEventsCache.ContainsKey(resourceId))
            {
                isRemoved = _systemEventsCache.TryRemove(resourceId, out _);
            }

            return isRemoved;
        }

        /// <summary>
        /// Get-or-create for the unbounded backup and restore subject of this NVR.
        /// </summary>
        public IObservable<SystemEvent> SubscribeNvrBackupRestoreEvents(Guid resourceId)
        {
            if (!_nvrBackupRestoreCache.TryGetValue(resourceId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<SystemEvent>();
                _nvrBackupRestoreCache.TryAdd(resourceId, replaySubject);
            }

            return replaySubject;
        }

        /// <summary>
        /// Returns false when no subject was registered for the id.
        /// </summary>
        public bool UnSubscribeNvrBackupRestoreEvents(Guid resourceId)
        {
            var isRemoved = false;
            if (_nvrBackupRestoreCache.ContainsKey(resourceId))
            {
                isRemoved = _nvrBackupRestoreCache.TryRemove(resourceId, out _);
            }

            return isRemoved;
        }

        /// <summary>
        /// Despite the general name, this reads the NVR and Device status cache filled by
        /// NvrEventReceived.
        /// </summary>
        public IObservable<SystemEvent> SubscribeResourceEvents(Guid resourceId)
        {
            if (!_nvrDeviceStatusCache.TryGetValue(resourceId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<SystemEvent>(1);
                _nvrDeviceStatusCache.TryAdd(resourceId, replaySubject);
            }

            return replaySubject;
        }

        /// <summary>
        /// Removing the entry makes NvrEventReceived create a new subject on the next status event.
        /// The removed subject is not disposed.
        /// </summary>
        public bool UnSubscribeResourceEvents(Guid resourceId)
        {
            var isRemoved = false;
            if (_nvrDeviceStatusCache.ContainsKey(resourceId))
            {
                isRemoved = _nvrDeviceStatusCache.TryRemove(resourceId, out _);
            }

            return isRemoved;
        }

        /// <summary>
        /// A subject created here starts with a null value, so subscribers always get an immediate
        /// first value and must accept null. A subject created first by RNvrEventReceived has no
        /// such null.
        /// </summary>
        public IObservable<SystemEvent> SubscribeRnvrEvents(Guid nvrId)
        {
            if (!_rNvrUpdatesCache.TryGetValue(nvrId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<SystemEvent>(1);
                replaySubject.OnNext(null);
                _rNvrUpdatesCache.TryAdd(nvrId, replaySubject);
            }

            return replaySubject;
        }

        /// <summary>
        /// Handles NVR and device on/off status. It first checks whether a redundant-NVR event is
        /// stored for this NVR, then updates the resource models of the NVR and the device, and
        /// finally stores the event for SubscribeResourceEvents.
        /// </summary>
        private void NvrEventReceived(SystemEvent obj)
        {
            var clearStreamUpdate = false;
            // Only an NVR reporting Ready with a Normal operation can set clearStreamUpdate.
            // ReplaySubject delivers its buffered value during Subscribe, so the flag is already
            // set when the resource update below runs.
            if (obj is { SourceType: SourceType.NVR } && obj.EventState == EventState.Ready &&
                obj.Operation == EventOperation.Normal)
                if (_rNvrUpdatesCache.TryGetValue(obj.SourceId, out var systemEvent))
                    systemEvent.Take(1).Subscribe(v =>
                    {
                        // The null seed from SubscribeRnvrEvents leaves the flag false. Any stored
                        // RedundantActive event sets it true.
                        if (v != null) clearStreamUpdate = true;
                    });

            // Uses the first non-empty resource list. Take(1) ends the subscription after that
            // list is handled.
            _resourceService.ResourceStream.Where(v => v.Any()).Take(1).Subscribe(v =>
            {
                // Any state other than Ready counts as disconnected. For example, Ready gives
                // UseDeviceUrl false for the NVR's resources and Off gives true.
                var isNvrDisconnected = !(obj != null && obj.EventState == EventState.Ready);
                v.Where(r => r.NvrId == obj.SourceId).ToList().ForEach(k =>
                {
                    // When a redundant-NVR event was stored, each resource of this NVR gets
                    // (event, false) on its stream subject, but only if someone already created
                    // that subject.
                    if (clearStreamUpdate) UpdateStreamStatus(k.Id, new Tuple<SystemEvent, bool>(obj, false));

                    k.UseDeviceUrl = isNvrDisconnected;
                });
                // Resources whose DeviceId is the event source go offline for every state except
                // Ready.
                v.Where(r => r.DeviceId == obj.SourceId).ToList().ForEach(a => { a.IsOffline = !(obj.EventState == EventState.Ready); });
            });

            if (!_nvrDeviceStatusCache.TryGetValue(obj.SourceId, out var subjectNvr))
            {
                subjectNvr = new ReplaySubject<SystemEvent>(1);
                _nvrDeviceStatusCache.TryAdd(obj.SourceId, subjectNvr);
            }

            subjectNvr.OnNext(obj);
        }

        /// <summary>
        /// Handles RedundantActive events for an NVR. The NVR id comes from the event's "NvrId"
        /// key, not from SourceId. When the key is absent, a fresh random id is used, so the event
        /// lands under an id no caller holds.
        /// </summary>
        private void RNvrEventReceived(SystemEvent obj)
        {
            var str = obj.GetKeyValue("NvrId")?.Value;
            var nvrId = Guid.Parse(str ?? Guid.NewGuid().ToString());
            // Only an On state with a Normal operation pushes (event, false) to each resource of
            // that NVR. Other states are just stored.
            if (obj.EventState == EventState.On && obj.Operation == EventOperation.Normal)
                _resourceService.ResourceStream.Where(v => v.Any()).Take(1).Subscribe(v =>
                {
                    v.Where(r => r.NvrId == nvrId).ToList().ForEach(k => { UpdateStreamStatus(k.Id, new Tuple<SystemEvent, bool>(obj, false)); });
                });

            // Storing the event here is what NvrEventReceived later checks for a non-null value.
            if (!_rNvrUpdatesCache.TryGetValue(nvrId, out var systemEvent))
            {
                systemEvent = new ReplaySubject<SystemEvent>(1);
                _rNvrUpdatesCache.TryAdd(nvrId, systemEvent);
            }

            systemEvent.OnNext(obj);
        }

        /// <summary>
        /// Copies the input's EventState onto every resource whose Id equals the event source,
        /// using the first non-empty resource list.
        /// </summary>
        private void DigitalInputStatusChanged(SystemEvent v)
        {
            _resourceService.ResourceStream.Where(r => r.Any()).Take(1)
                .Subscribe(s => { s.Where(a => a.Id == v.SourceId).ToList().ForEach(r => r.EventState = v.EventState); });
        }

        /// <summary>
        /// Same update as digital inputs, for relay outputs.
        /// </summary>
        private void RelayOutputStatusChanged(SystemEvent v)
        {
            _resourceService.ResourceStream.Where(r => r.Any()).Take(1)
                .Subscribe(s => { s.Where(a => a.Id == v.SourceId).ToList().ForEach(r => r.EventState = v.EventState); });
        }

        /// <summary>
        /// Splits a buffered batch by operation and runs deletes, then adds, then changes. For a
        /// batch holding a Deleted and a New event for the same id, the delete runs first and the
        /// add then recreates the item. Events with any other operation are ignored.
        /// </summary>
        private void NotificationReceived(List<SystemEvent> events)
        {
            var deleted = events.Where(v => v.Operation == EventOperation.Deleted).ToList();
            var added = events.Where(v => v.Operation == EventOperation.New).ToList();
            var changed = events.Where(v => v.Operation == EventOperation.Changed).ToList();
            if (deleted.Any()) HandleDeleted(deleted);
            if (added.Any()) HandleAdded(added);
            if (changed.Any()) HandleChanged(changed);
        }

        /// <summary>
        /// Each handler filters the whole batch by source type or payload name. Streams go first,
        /// then NVRs, resources, devices and external events.
        /// </summary>
        private void HandleAdded(List<SystemEvent> @event)
        {
            HandleAddedStreams(@event);
            HandleAddedNvr(@event);
            HandleAddedResources(@event);
            HandleAddedDevice(@event);
            HandleAddedExternalEvent(@event);
        }

        /// <summary>
        /// Forwards only the NVR events whose payload parses as NVR data.
        /// </summary>
        private void HandleAddedNvr(List<SystemEvent> @event)
        {
            var stData = @event.Where(v => v.SourceType == SourceType.NVR).ToList();
            if (stData.Any())
            {
                var nvrs = ParseNvrData(stData);
                if (nvrs.Any())
                {
                    _resourceService.AddNvrStreams(nvrs);
                }
            }
        }

        /// <summary>
        /// Keeps events whose JSON object has Name "NVR" and an object under Data. Empty payloads,
        /// other names and non-object Data are dropped. JSON that fails to parse throws out of this
        /// method, since there is no catch here.
        /// </summary>
        private static List<Nvr> ParseNvrData(List<SystemEvent> nvrs)
        {
            return nvrs.Select(v =>
            {
                var json = v.GetObject()?.Value;
                if (!string.IsNullOrWhiteSpace(json))
                {
                    var jObj = JObject.Parse(json);
                    var name = jObj.GetValue("Name");
                    if (name?.ToString() == "NVR")
                    {
                        var jData = jObj.GetValue("Data") as JObject;
                        if (jData != null)
                        {
                            return jData.ToObject<Nvr>();
                        }
                    }

                    return null;
                }

                return null;
            }).Where(r => r != null).ToList();
        }

        /// <summary>
        /// Accepts only payloads named "StorageConfig". An object under Data becomes one
        /// RecordingStorage stamped with the event's SourceId. An array is treated as a list of
        /// volumes and wrapped in a new RecordingStorage with that SourceId. Anything else is
        /// dropped.
        /// </summary>
        private static List<RecordingStorage> ParseNvrStorageData(List<SystemEvent> nvrEvents)
        {
            return nvrEvents.Select(v =>
            {
                var json = v.GetObject()?.Value;
                if (string.IsNullOrWhiteSpace(json)) return null;

                var jObj = JObject.Parse(json);
                var name = jObj.GetValue("Name");
                if (name?.ToString() == "StorageConfig")
                {
                    var jData = jObj.GetValue("Data");
                    if (jData is JObject jO)
                    {
                        var res = jO.ToObject<RecordingStorage>();
                        if (res == null) return null;
                        res.SourceId = v.SourceId;
                        return res;
                    }

                    if (jData is JArray jA)
                    {
                        var recData = jA.ToObject<List<Volume>>();
                        return new RecordingStorage { Volumes = recData, SourceId = v.SourceId };
                    }
                }

                return null;
            }).Where(r => r != null).ToList();
        }

        /// <summary>
        /// Takes external-listener events that carry ExtraData and a parsed Data. Against the first
        /// list from ExternalEventsStream it appends only those whose Data.Id is not already
        /// present. It then changes that list in place and passes it back to UpdateExternalEvents.
        /// </summary>
        private void HandleAddedExternalEvent(List<SystemEvent> @event)
        {
            var res = @event.Where(v => v.ExtraData != null && v.SourceType == SourceType.ExternalEventListener).Select(
                v =>
                {
                    return JsonConvert.DeserializeObject<ExternalEventData>(v.GetObject().Value);
                }).Where(v => v?.Data != null)
                .ToList();
            if (res.Any())
                _resourceService.ExternalEventsStream.Take(1).Subscribe(v =>
                {
                    var newExternalEvents = res.Where(r => v.All(x => x.Id != r.Data.Id)).Select(n => n.Data).ToList();
                    v.AddRange(newExternalEvents);
                    _resourceService.UpdateExternalEvents(v);
                });
        }

        /// <summary>
        /// Deserializes every event in the batch as ResourceData, whatever its source type, and
        /// keeps those whose Name is "Resource". When there are none, it checks for payloads named
        /// "PartnerDetails", so partner additions are handled either way.
        /// </summary>
        private void HandleAddedResources(List<SystemEvent> @event)
        {
            var addedResources = @event.Select(v =>
            {
                var json = v.GetObject()?.Value;
                if (json == null) return null;
                return JsonConvert.DeserializeObject<ResourceData>(json);
            }).Where(r => r != null && r.Data != null && r.Name == nameof(Resource)).ToList();
            if (addedResources.Any())
            {
                HandleAddedResourceModels(addedResources);
                HandleAddedActionPlan(@event);
            }
            else
            {
                var addedPartnerDetails = @event.Select(v =>
                {
                    var json = v.GetObject()?.Value;
                    if (json == null) return null;
                    return JsonConvert.DeserializeObject<ResourceData>(json);
                }).Where(r => r != null && r.Data != null && r.Name == nameof(SourceType.PartnerDetails)).ToList();
                if (addedPartnerDetails.Any()) HandleAddedActionPlan(@event);
            }
        }

        /// <summary>
        /// Parse failures are turned into nulls and filtered out. UpdatePartnerResources is still
        /// called when every partner event failed to parse, with an empty list.
        /// </summary>
        private void HandleAddedActionPlan(List<SystemEvent> res)
        {
            var actionPlans = res.Where(v => v.SourceType == SourceType.PartnerDetails).ToList();
            if (actionPlans.Any())
            {
                var externalPartners = actionPlans.Select(v =>
                {
                    try
                    {
                        var json = v.GetObject()?.Value;
                        return json != null
                            ? JsonConvert.DeserializeObject<ExternalPartnerData>(json!)?.Data
                            : null;
                    }
                    catch (Exception e)
                    {
                        return null;
                    }
                }).Where(r => r != null).ToList();
                _resourceService.UpdatePartnerResources(externalPartners);
            }
        }

        /// <summary>
        /// First lets HandleRemovedChannels update existing video and audio sources in place. Then
        /// it copies the current models and appends only those whose Id is new, each given the full
        /// permission set. The Ungrouped folder gets nodes for them, and the resource service
        /// rebuilds its model list from the copy.
        /// </summary>
        private void HandleAddedResourceModels(List<ResourceData> res)
        {
            HandleRemovedChannels(res);
            var existingResources = _resourceService.ResourceStreamModels.ToList();
            var newlyAdded = res.Where(r => existingResources.All(x => x.Id != r.Data.Id))
                .Select(n => n.Data)
                .ToList();
            if (newlyAdded.Any())
            {
                newlyAdded.ForEach(n => { n.Permissions = GetResourcePermission(); });
                existingResources.AddRange(newlyAdded);
                // The tree is refreshed only when at least one new resource has a valid resource
                // type.
                if (newlyAdded.Any(k => k.ResourceType.IsValidResource())) _resourceService.UpdateTreeResources();

                _resourceService.ResourceGroupStream.Take(1)
                    .Subscribe(g =>
                    {
                        UpdateResourceGroupModel(g?.Children, newlyAdded);
                        _resourceService.RefreshResourceModelList(existingResources, g);
                    });
            }
            else
            {
                // With nothing new, the list is still refreshed, so updates made by
                // HandleRemovedChannels are published.
                _resourceService.ResourceGroupStream.Take(1)
                    .Subscribe(g => { _resourceService.RefreshResourceModelList(existingResources, g); });
            }
        }

        /// <summary>
        /// Collects the cached device notifications whose key is among the device ids of the given
        /// models. It removes each by the id of its device and forwards them as added devices.
        /// </summary>
        private void ProcessUnMappedDevices(List<ResourceModel> v)
        {
            var validKeys = v.ToDeviceIdSet();
            var matchedDevices = new List<DeviceNotification>();
            foreach (var kvp in _unMappedDeviceCache)
            {
                if (validKeys.Contains(kvp.Key)) matchedDevices.Add(kvp.Value);
            }

            matchedDevices.ForEach(e => { _unMappedDeviceCache.TryRemove(e.Data.Device.Id, out _); });
            NotifyAddedDevices(matchedDevices);
        }

        /// <summary>
        /// Picks incoming resources whose Id matches an existing VideoSource or AudioSource model
        /// and updates those models in place. The Ungrouped folder is then updated with every
        /// incoming resource, not only the matched ones. Returns true when at least one matched.
        /// </summary>
        public bool HandleRemovedChannels(List<ResourceData> res)
        {
            var existingResources = _resourceService.ResourceStreamModels.ToList();
            var updatedResource = res.Where(r => existingResources.Any(x =>
                x.Id == r.Data?.Id && x.ResourceType is ResourceType.VideoSource or ResourceType.AudioSource)).Select(
                n =>
                {
                    return n.Data;
                }).ToList();
            if (updatedResource.Any())
            {
                updatedResource.ForEach(n => { n.Permissions = GetResourcePermission(); });
                HandleUpdateResources(updatedResource);
                _resourceService.ResourceGroupStream.Take(1).Subscribe(g =>
                {
                    UpdateResourceGroupModel(g?.Children,
                        res.Select(n =>
                        {
                            return n.Data;
                        }).ToList());
                });
                if (updatedResource.Any(k => k.ResourceType.IsValidResource())) _resourceService.UpdateTreeResources();

                return true;
            }

            return false;
        }

        /// <summary>
        /// A new array is built on each call, so no two models share one permissions array.
        /// </summary>
        private ResourcePermission[] GetResourcePermission()
        {
            return new[]
            {
                ResourcePermission.AUX,
                ResourcePermission.Live,
                ResourcePermission.Playback,
                ResourcePermission.PTZ,
                ResourcePermission.ViewResource
            };
        }

        /// <summary>
        /// Parses stream events, hands them to the resource service and then notifies per source id
        /// with refreshData false. The notification therefore uses the parsed streams, not a new
        /// lookup.
        /// </summary>
        private void HandleAddedStreams(List<SystemEvent> @event)
        {
            var streams = @event.Where(v => v.SourceType == SourceType.Stream).ToList();
            if (streams.Any())
            {
                var res = HandleStreams(streams);
                _resourceService.UpdateStreamList(res);
                var videoStreams = res.OfType<VideoStream>().ToList();
                NotifyNvrStreamChanged(videoStreams, false);
                var audioStreams = res.OfType<AudioStream>().ToList();
                NotifyNvrAudioStreamChanged(audioStreams, false);
            }
        }

        /// <summary>
        /// The SourceType inside Data picks the concrete type. VideoSource gives a VideoStream,
        /// AudioSource or AudioOutput gives an AudioStream, and any other type gives null. A
        /// missing payload or bad JSON throws inside the try and also gives null, with no log
        /// entry.
        /// </summary>
        private List<BaseStream> HandleStreams(List<SystemEvent> streams)
        {
            return streams.Select(v =>
            {
                var json = v.GetObject()?.Value;
                try
                {
                    var jObj = JObject.Parse(json!);
                    var data = (JObject)jObj["Data"];
                    return data.SelectToken(nameof(BaseStream.SourceType)).ToObject<SourceType>() switch
                    {
                        SourceType.VideoSource => (BaseStream)data.ToObject<VideoStream>(),
                        SourceType.AudioSource or SourceType.AudioOutput => data.ToObject<AudioStream>(),
                        _ => null
                    };
                }
                catch (Exception e)
                {
                }

                return null;
            }).Where(r => r != null).ToList();
        }

        /// <summary>
        /// Streams and groups are removed before resources and NVRs, and devices and external
        /// events last.
        /// </summary>
        private void HandleDeleted(List<SystemEvent> events)
        {
            HandleDeletedStream(events);
            HandleDeletedResourceGroups(events);
            HandleDeletedResources(events);
            HandleDeletedNvr(events);
            HandleDeletedDevice(events);
            HandleDeleteExternalEvent(events);
        }

        /// <summary>
        /// Passes the ids of deleted NVRs straight to the resource service, with no payload
        /// parsing.
        /// </summary>
        private void HandleDeletedNvr(List<SystemEvent> events)
        {
            var resources = events.Where(v => v.SourceType == SourceType.NVR).ToList();
            if (resources.Any())
                _resourceService.DeleteNvrStream(resources.Select(k => k.SourceId).ToList());
        }

        /// <summary>
        /// Deleted streams are identified only by SourceId.
        /// </summary>
        private void HandleDeletedStream(List<SystemEvent> events)
        {
            var toDelete = events.Where(v => v.SourceType == SourceType.Stream).Select(a => a.SourceId).ToList();
            if (toDelete.Any()) _resourceService.UpdateDeleteStreams(toDelete);
        }

        /// <summary>
        /// Removes external events whose Id string equals the event's SourceId formatted by
        /// Guid.ToString, which is lowercase with hyphens. The list is changed in place and then
        /// published.
        /// </summary>
        private void HandleDeleteExternalEvent(List<SystemEvent> events)
        {
            var res = events.Where(v => v.SourceType == SourceType.ExternalEventListener).ToList();
            if (res.Any())
                _resourceService.ExternalEventsStream.Take(1).Subscribe(v =>
                {
                    v.Where(r => res.Any(re => r.Id == re.SourceId.ToString()))
                        .ToList().ForEach(r => { v.Remove(r); });

                    _resourceService.UpdateExternalEvents(v);
                });
        }

        /// <summary>
        /// Device and PartnerDetails are in the accepted set, so both a deleted device's channels
        /// and partner entries are handled here.
        /// </summary>
        private void HandleDeletedResources(List<SystemEvent> events)
        {
            var resources = events.Where(v => ValidateResource(v.SourceType)).ToList();
            if (resources.Any())
            {
                HandleDeletedResourceModels(resources);
                HandleDeletedActionPlans(resources);
            }
        }

        /// <summary>
        /// Builds partners carrying only their Id and passes them to UpdatePartnerResources with
        /// the second argument set to true.
        /// </summary>
        private void HandleDeletedActionPlans(List<SystemEvent> res)
        {
            var actionPlans = res.Where(v => v.SourceType == SourceType.PartnerDetails).ToList();
            if (actionPlans.Any())
            {
                var externalPartners = actionPlans.Select(v =>
                {
                    return new ExternalPartner { Id = v.SourceId.ToString() };
                }).ToList();
                _resourceService.UpdatePartnerResources(externalPartners, true);
            }
        }

        /// <summary>
        /// A resource matches when its Id or DeviceId is the deleted source, so deleting a device
        /// also catches its channels. Resources already of a playback type are skipped. Live audio
        /// and video sources stay in the list but become playback types. Every other match is
        /// notified as deleted and removed from the list.
        /// </summary>
        private void HandleDeletedResourceModels(List<SystemEvent> res)
        {
            _resourceService.ResourceStream.Where(v => v.Any()).Take(1).Subscribe(v =>
            {
                var deleted = v.Where(r => res.Any(re =>
                    (r.Id == re.SourceId || r.DeviceId == re.SourceId) &&
                    r.ResourceType != ResourceType.PlaybackVideoSource &&
                    r.ResourceType != ResourceType.PlaybackAudioSource)).ToList();
                deleted.ForEach(d =>
                {
                    switch (d.ResourceType)
                    {
                        case ResourceType.AudioSource:
                            d.UpdateResourceType(ResourceType.PlaybackAudioSource);
                            d.ResourceType = ResourceType.PlaybackAudioSource;
                            break;
                        case ResourceType.VideoSource:
                            d.UpdateResourceType(ResourceType.PlaybackVideoSource);
                            d.ResourceType = ResourceType.PlaybackVideoSource;
                            break;
                        default:
                            d.NotifyObjectDeleted();
                            v.Remove(d);
                            break;
                    }
                });
                if (deleted.Any())
                {
                    _resourceService.ResourceGroupStream.Take(1)
                        .Subscribe(g =>
                        {
                            // Looks each deleted id up anywhere in the group tree and turns
                            // VideoSource nodes into PlaybackVideoSource, matching the model
                            // change above.
                            deleted.Select(d => GetRemovedResourceGroupModel(g.Children, d.Id)).Where(k =>
                                    k is { Type: ResourceType.VideoSource })
                                .ToList().ForEach(l => l.Type = ResourceType.PlaybackVideoSource);

                            _resourceService.RefreshResourceModelList(v, g);
                            if (deleted.Any(k => k.ResourceType == ResourceType.Map)) _resourceService.EvaluateShowOnMap();
                        });

                    // The tree refresh runs when any deleted resource has a valid type, checked
                    // after the playback conversion above.
                    if (deleted.Any(k => k.ResourceType.IsValidResource())) _resourceService.UpdateTreeResources();
                }
            });
        }

        /// <summary>
        /// Removes only direct children of the root group whose Id matches a deleted group. Nested
        /// groups are not searched here.
        /// </summary>
        private void HandleDeletedResourceGroups(List<SystemEvent> events)
        {
            var groups = events.Where(v => v.SourceType == SourceType.ResourceGroup).ToList();
            if (groups.Any())
                _resourceService.ResourceStream.Take(1)
                    .Subscribe(v =>
                    {
                        _resourceService.ResourceGroupStream.Take(1)
                            .Subscribe(g =>
                            {
                                g.Children.Where(c => groups.Any(gp => c.Id == gp.SourceId))
                                    .ToList().ForEach(k => g.Children.Remove(k));
                                _resourceService.RefreshResourceModelList(v, g);
                            });
                    });
        }

        /// <summary>
        /// Breadth first within a level, then depth first: every node of the current list is
        /// checked before descending. For example, [A[X], B] looking for B returns B without
        /// entering A. A null list returns null.
        /// </summary>
        private static ResourceGroupModel GetRemovedResourceGroupModel(
            List<ResourceGroupModel> resourceGroupModels, Guid resId)
        {
            if (resourceGroupModels == null) return null;
            var resGroupRes = resourceGroupModels.FirstOrDefault(v => v.Id == resId);
            if (resGroupRes != null)
                return resGroupRes;
            foreach (var childModel in resourceGroupModels)
            {
                var child = GetRemovedResourceGroupModel(childModel.Children, resId);
                if (child != null)
                    return child;
            }

            return null;
        }

        /// <summary>
        /// Works only on the top-level folder named UNGROUPED. A resource with no node there gets a
        /// new leaf of order 0. One that already has a node only has its Type updated. When the
        /// folder's Children is null nothing is added.
        /// </summary>
        private void UpdateResourceGroupModel(List<ResourceGroupModel> resourceGroupModels,
            List<ResourceModel> resourceModels)
        {
            var unGroupFolder = resourceGroupModels?.FirstOrDefault(i => i.Name == Ungrouped);
            if (unGroupFolder != null)
            {
                resourceModels.ForEach(v =>
                {
                    var resGroupData = unGroupFolder.Children?.FirstOrDefault(c => c.Id == v.Id);
                    if (resGroupData == null)
                        unGroupFolder.Children?.Add(new ResourceGroupModel
                        {
                            Children = new List<ResourceGroupModel>(),
                            HasGroupUpdate = "0",
                            Id = v.Id,
                            Name = v.Name,
                            Order = 0,
                            Type = v.ResourceType
                        });
                    else
                        resGroupData.Type = v.ResourceType;
                });
            }
        }

        /// <summary>
        /// The group format depends on the server's TreeHierarchyV2Supported flag. Streams are
        /// applied before resources so later handlers see updated streams.
        /// </summary>
        private void HandleChanged(List<SystemEvent> events)
        {
            HandleChangedStreams(events);
            if (_serverFeatures.TreeHierarchyV2Supported)
                HandleChangedResourceGroupsV2(events);
            else
                HandleChangedResourceGroups(events);
            HandleChangedResources(events);
            HandleChangedNvr(events);
            HandleChangeDevice(events);
            HandleChangedPartnerDetails(events);
            HandleChangedExternalEvent(events);
        }

        /// <summary>
        /// Deleted devices are passed on by SourceId only.
        /// </summary>
        private void HandleDeletedDevice(List<SystemEvent> events)
        {
            var deleted = events.Where(v => v.SourceType == SourceType.Device).ToList();
            if (deleted.Any())
            {
                var res = deleted.Select(v =>
                {
                    return v.SourceId;
                }).ToList();
                if (res.Any())
                    _resourceService.DeleteDeviceStreams(res);
            }
        }

        /// <summary>
        /// Device additions need a parsed payload with non-null Data. They are forwarded without
        /// passing through the unmapped-device cache.
        /// </summary>
        private void HandleAddedDevice(List<SystemEvent> @event)
        {
            var devices = @event.Where(v => v.SourceType == SourceType.Device).ToList();
            if (devices.Any())
            {
                var added = devices.Select(v =>
                {
                    var json = v.GetObject()?.Value;
                    if (json == null) return null;
                    return JsonConvert.DeserializeObject<DeviceNotification>(json);
                }).Where(r => r != null && r.Data != null).ToList();
                if (added.Any())
                {
                    NotifyAddedDevices(added);
                } 
            }
        }

        /// <summary>
        /// Takes each notification's device, which may be null, and hands the list to
        /// AddDeviceStreams. The list has one item per notification, so it is non-empty whenever
        /// the input is.
        /// </summary>
        private void NotifyAddedDevices(List<DeviceNotification> mappedDevices)
        {
            var res = mappedDevices.Select(n =>
            {
                return n.Data?.Device;
            }).ToList();
            if (res.Any())
                _resourceService.AddDeviceStreams(res);
        }

        /// <summary>
        /// Device changes are parsed as DeviceData. Events with missing payloads or Data are
        /// dropped before UpdateDeviceStreams.
        /// </summary>
        private void HandleChangeDevice(List<SystemEvent> @event)
        {
            var changed = @event.Where(v => v.SourceType == SourceType.Device).ToList();
            if (changed.Any())
            {
                var res = changed.Select(v =>
                {
                    var json = v.GetObject()?.Value;
                    if (json == null) return null;
                    return JsonConvert.DeserializeObject<DeviceData>(json);
                }).Where(r => r != null && r.Data != null).ToList();
                if (res.Any())
                {
                    var deviceUpdate = res.Select(n =>
                    {
                        return n.Data;
                    }).ToList();
                    if (deviceUpdate.Any())
                        _resourceService.UpdateDeviceStreams(deviceUpdate);
                }
            }
        }

        /// <summary>
        /// Only replaces external events that already exist by Data.Id. Changes for ids not in the
        /// list are ignored. UpdateExternalEvents runs once for each replaced item, and a failure
        /// on one item is logged without stopping the rest.
        /// </summary>
        private void HandleChangedExternalEvent(List<SystemEvent> events)
        {
            var res = events.Where(v => v.ExtraData != null && v.SourceType == SourceType.ExternalEventListener).Select(
                v =>
                {
                    return JsonConvert.DeserializeObject<ExternalEventData>(v.GetObject().Value);
                }).Where(v => v?.Data != null).ToList();
            if (res.Any())
                _resourceService.ExternalEventsStream.Take(1).Subscribe(v =>
                {
                    res.ForEach(r =>
                    {
                        try
                        {
                            var eData = v.FirstOrDefault(e => e.Id == r.Data.Id);
                            if (eData != null)
                            {
                                v.Remove(eData);
                                v.Add(r.Data);
                                _resourceService.UpdateExternalEvents(v);
                            }
                        }
                        catch (Exception e)
                        {
                            _logger.Error($"HandleChangedExternalEvent :{e}", e);
                        }
                    });
                });
        }

        /// <summary>
        /// Same parsing as HandleStreams, but failures are logged. The notifiers are called with
        /// refreshData true, so each source's streams are read again from the resource service
        /// after UpdateChangedStreamList has applied the change.
        /// </summary>
        private void HandleChangedStreams(List<SystemEvent> @event)
        {
            var streams = @event.Where(v => v.SourceType == SourceType.Stream).ToList();
            if (streams.Any())
            {
                var res = streams.Select(v =>
                {
                    var json = v.GetObject()?.Value;
                    try
                    {
                        var jObj = JObject.Parse(json!);
                        var data = (JObject)jObj["Data"];
                        return data.SelectToken(nameof(BaseStream.SourceType)).ToObject<SourceType>() switch
                        {
                            SourceType.VideoSource => (BaseStream)data.ToObject<VideoStream>(),
                            SourceType.AudioSource or SourceType.AudioOutput => data.ToObject<AudioStream>(),
                            _ => null
                        };
                    }
                    catch (Exception e)
                    {
                        _logger.Error($"HandleChangedStreams :{e}", e);
                    }

                    return null;
                }).Where(r => r != null).ToList();
                _resourceService.UpdateChangedStreamList(res);

                var videoStreams = res.Where(v => v is VideoStream).ToList();
                if (videoStreams.Any())
                    NotifyNvrStreamChanged(videoStreams.Cast<VideoStream>().ToList());

                var audioStreams = res.Where(v => v is AudioStream).ToList();
                if (audioStreams.Any()) NotifyNvrAudioStreamChanged(audioStreams.Cast<AudioStream>().ToList());
            }
        }

        /// <summary>
        /// Pushes only into an existing subject. A status sent before anyone has called
        /// SubscribeNvrStreamUpdates for the id is not stored.
        /// </summary>
        public void UpdateStreamStatus(Guid sourceId, Tuple<SystemEvent, bool> status)
        {
            if (_nvrStreamCache.TryGetValue(sourceId, out var replaySubject))
                replaySubject.OnNext(status);
        }

        /// <summary>
        /// Groups streams by SourceId and emits only when every stream of that source reports the
        /// same NvrStreamingInfo.ServerId. For example, two streams of a camera both on server S
        /// emit (SourceId = S, true), while one on S and one on T emits nothing. ServerId must be a
        /// Guid string for the parse to succeed.
        /// </summary>
        private void NotifyNvrStreamChanged(List<VideoStream> streams, bool refreshData = true)
        {
            if (!streams.Any()) return;
            streams.GroupBy(v => v.SourceId).ToList().ForEach(g =>
            {
                var id = g.Key;
                var streamData = refreshData ? _resourceService.GetVideoStream(id) : g.ToList();
                var firstStream = streamData?.FirstOrDefault();
                if (firstStream is not null && streamData.TrueForAll(s => firstStream.NvrStreamingInfo.ServerId == s.NvrStreamingInfo.ServerId))
                {
                    if (!_nvrStreamCache.TryGetValue(id, out var replaySubject))
                    {
                        replaySubject = new ReplaySubject<Tuple<SystemEvent, bool>>(1);
                        _nvrStreamCache.TryAdd(id, replaySubject);
                    }

                    replaySubject.OnNext(new Tuple<SystemEvent, bool>(
                        new SystemEvent { SourceId = Guid.Parse(firstStream.NvrStreamingInfo.ServerId) }, true));
                }
            });
        }

        /// <summary>
        /// Same rule as the video notifier. It writes into the same _nvrStreamCache, so video and
        /// audio streams with one source id share a subject.
        /// </summary>
        private void NotifyNvrAudioStreamChanged(List<AudioStream> streams, bool refreshData = true)
        {
            if (!streams.Any()) return;
            streams.GroupBy(v => v.SourceId).ToList().ForEach(g =>
            {
                var id = g.Key;
                var streamData = refreshData ? _resourceService.GetAudioStream(id) : g.ToList();
                var firstStream = streamData?.FirstOrDefault();
                if (firstStream is not null && streamData.TrueForAll(s => firstStream.NvrStreamingInfo.ServerId == s.NvrStreamingInfo.ServerId))
                {
                    if (!_nvrStreamCache.TryGetValue(id, out var replaySubject))
                    {
                        replaySubject = new ReplaySubject<Tuple<SystemEvent, bool>>(1);
                        _nvrStreamCache.TryAdd(id, replaySubject);
                    }

                    replaySubject.OnNext(new Tuple<SystemEvent, bool>(
                        new SystemEvent { SourceId = Guid.Parse(firstStream.NvrStreamingInfo.ServerId) }, true));
                }
            });
        }

        /// <summary>
        /// If any NVR event in the batch parses as storage configuration, only storage is updated
        /// and the return skips NVR data parsing for the whole batch. For example, a batch with one
        /// StorageConfig and one NVR payload updates storage only.
        /// </summary>
        private void HandleChangedNvr(List<SystemEvent> events)
        {
            var nvrs = events.Where(v => v.SourceType == SourceType.NVR).ToList();
            if (nvrs.Any())
            {
                var storages = ParseNvrStorageData(nvrs);
                if (storages != null && storages.Any())
                {
                     _resourceService.UpdateNvrStorageStream(storages);
                     return;
                }

                var res = ParseNvrData(nvrs);
                _resourceService.UpdateNvrStreams(res);
            }
        }

        private void HandleChangedResources(List<SystemEvent> events)
        {
            // An AlarmMonitor event passes even without ExtraData. Other types need ExtraData and
            // a type from ValidateChangeResource.
            var res = events.Where(v => v.SourceType == SourceType.AlarmMonitor || (v.ExtraData != null &&
                                                                                 ValidateChangeResource(v.SourceType)))
                .Select(v =>
                {
                    try
                    {
                        // An AlarmMonitor event without ExtraData does not come with new data.
                        // Instead, the existing model has its VmdcExtraData marked deleted and is
                        // returned as the updated resource, or null if no model has that id.
                        if (v.SourceType == SourceType.AlarmMonitor && v.ExtraData is null)
                        {
                            var alarm = _resourceService.ResourceStreamModels.FirstOrDefault(r => r.Id == v.SourceId);
                            if (alarm?.VmdcExtraData != null)
                            {
                                alarm.VmdcExtraData.Isdeleted = true;
                            }

                            return alarm;
                        }
                        else
                        {
                            // Other payloads are deserialized and have map items rebuilt by
                            // GetResourceData. Exceptions are logged and the event is dropped.
                            return GetResourceData(
                                JsonConvert.DeserializeObject<ResourceData>(v.GetObject().Value),
                                v.GetObject().Value)?.Data;
                        }
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Notification serialization error...", e);
                        return null;
                    }
                }).Where(v => v != null).ToList();
            HandleUpdateResources(res);
            if (res.Any(k => k.ResourceType.IsValidResource())) _resourceService.UpdateTreeResources();
        }

        /// <summary>
        /// For each incoming model, finds the current model with the same Id and copies its local
        /// runtime flags onto the incoming one. The old model is then notified with the incoming
        /// data and the service is updated. Ids with no current model are skipped.
        /// </summary>
        private void HandleUpdateResources(List<ResourceModel> resourceModels)
        {
            if (resourceModels.Any())
            {
                resourceModels.ForEach(k =>
                {
                    var model = _resourceService.ResourceStreamModels.FirstOrDefault(r => r.Id == k.Id);
                    if (model != null)
                    {
                        var data = ReconcileResource(model, k);
                        model.NotifyObjectUpdate(data);
                        _resourceService.UpdateResource(data);
                    }
                });

                // Map changes also re-evaluate show-on-map, once per call.
                if (resourceModels.Any(v => v.ResourceType == ResourceType.Map)) _resourceService.EvaluateShowOnMap();
            }
        }

        /// <summary>
        /// Partner detail changes need ExtraData and are parsed as VideoAIPartnerDetails. Only
        /// non-null Data entries reach UpdateExternalPartnerDetails.
        /// </summary>
        private void HandleChangedPartnerDetails(List<SystemEvent> events)
        {
            var res = events.Where(v => v.ExtraData != null && v.SourceType == SourceType.PartnerDetails).Select(
                v =>
                {
                    return JsonConvert.DeserializeObject<VideoAIPartnerDetails>(v.GetObject().Value);
                }).Select(r => r.Data).Where(r => r != null).ToList();
            if (res.Any()) _resourceService.UpdateExternalPartnerDetails(res);
        }

        /// <summary>
        /// For Map resources, re-reads MapItems from the raw JSON as MapData and wraps each with
        /// its object type, dropping items whose data is null. Other resources come back unchanged.
        /// </summary>
        private ResourceData GetResourceData(ResourceData resourceData, string json)
        {
            if (resourceData?.Data != null && (resourceData.Data.ResourceType == ResourceType.Map))
            {
                var jObj = JObject.Parse(json);
                var data = jObj["Data"];
                var mapData = ((JObject)data).SelectToken("MapItems").ToObject<List<MapData>>();
                resourceData.Data.MapItems = mapData?.Select(v => new MapItemsDetail
                    {
                        Data = v,
                        Type = GetMapItemType(v.MapItemType)
                    })
                    .Where(v => v.Data is not null)
                    .ToList();
            }

            return resourceData;
        }

        /// <summary>
        /// Image, Polygon and Text map to their object types. Any other value falls back to the
        /// image type.
        /// </summary>
        private MapItemObjectType GetMapItemType(MapItemType itemType)
        {
            switch (itemType)
            {
                case MapItemType.Image:
                    return MapItemObjectType.MapItemImage;
                case MapItemType.Polygon:
                    return MapItemObjectType.MapItemPolygon;
                case MapItemType.Text:
                    return MapItemObjectType.MapItemText;
                default:
                    return MapItemObjectType.MapItemImage;
            }
        }

        /// <summary>
        /// The V1 format carries a group with its children. Each changed group is merged into the
        /// root group, and the list is refreshed from the first non-empty resource list.
        /// </summary>
        private void HandleChangedResourceGroups(List<SystemEvent> events)
        {
            var changeGroups = events.Where(v => v.ExtraData != null && v.SourceType == SourceType.ResourceGroup).Select(
                v =>
                {
                    return JsonConvert.DeserializeObject<ResourceGroupData>(v.GetObject().Value);
                }).Where(v => v?.Data != null).ToList();
            if (changeGroups.Any())
                _resourceService.ResourceStream.Where(v => v.Any()).Take(1).Subscribe(v =>
                {
                    _resourceService.ResourceGroupStream.Take(1)
                        .Subscribe(g =>
                        {
                            changeGroups.ForEach(k => UpdateResourceGroup(k.Data, g));
                            _resourceService.RefreshResourceModelList(v, g);
                        });
                });
        }

        /// <summary>
        /// Matches the incoming children against the root group's direct children by Id. A match
        /// has its Name and Children replaced wholesale. An unmatched child is appended.
        /// </summary>
        private void UpdateResourceGroup(ResourceGroupModel resourceGroupData, ResourceGroupModel groupModel)
        {
            resourceGroupData.Children.ToList().ForEach(v =>
            {
                var resGroupData = groupModel.Children.FirstOrDefault(c => c.Id == v.Id);
                if (resGroupData != null)
                {
                    resGroupData.Name = v.Name;
                    resGroupData.Children = v.Children;
                }
                else
                    groupModel.Children.Add(v);
            });
        }

        /// <summary>
        /// Same flow as the V1 handler, but each payload is a list of individual group operations.
        /// </summary>
        private void HandleChangedResourceGroupsV2(List<SystemEvent> events)
        {
            var changeGroups = events.Where(v => v.ExtraData != null && v.SourceType == SourceType.ResourceGroup).Select(
                v =>
                {
                    return JsonConvert.DeserializeObject<ResourceGroupDataV2>(v.GetObject().Value);
                }).Where(v => v?.Data != null).ToList();
            if (changeGroups.Any())
                _resourceService.ResourceStream.Where(v => v.Any()).Take(1).Subscribe(v =>
                {
                    _resourceService.ResourceGroupStream.Take(1)
                        .Subscribe(g =>
                        {
                            changeGroups.ForEach(k => UpdateResourceGroupV2(k.Data, g));
                            _resourceService.RefreshResourceModelList(v, g);
                        });
                });
        }

        /// <summary>
        /// Each operation is applied under the group whose Id equals ParentId. Add also removes the
        /// item from the Ungrouped folder. Delete also puts it into Ungrouped if absent. When no
        /// parent is found, only Delete still acts, by adding the item to Ungrouped, and other
        /// operations are ignored.
        /// </summary>
        private void UpdateResourceGroupV2(List<ResourceGroupUpdateModel> resourceGroupData,
            ResourceGroupModel groupModel)
        {
            resourceGroupData.ForEach(v =>
            {
                var parentGroup = GetParentGroup(v.ParentId, groupModel);
                if (parentGroup != null)
                {
                    switch (v.OperationType)
                    {
                        case GroupOperationType.Add:
                            AddResourceGroup(v, parentGroup);
                            var folder = groupModel?.Children.FirstOrDefault(i => i.Name == Ungrouped);
                            if (folder != null)
                            {
                                var resGroupData = folder.Children?.FirstOrDefault(c => c.Id == v.Id);
                                if (resGroupData != null)
                                {
                                    folder.Children.Remove(resGroupData);
                                }
                            }
                            break;
                        case GroupOperationType.Delete:
                            DeleteResourceGroup(v, parentGroup);
                            var deletedGroupFolder = groupModel?.Children.FirstOrDefault(i => i.Name == Ungrouped);
                            if (deletedGroupFolder != null)
                            {
                                if (deletedGroupFolder?.Children?.All(k => k.Id != v.Id) == true) deletedGroupFolder?.Children?.Add(v);
                            }
                            break;
                        case GroupOperationType.GroupRename:
                            RenameResourceGroup(v, parentGroup);
                            break;
                        case GroupOperationType.ParentChange:
                            GroupParentUpdate(groupModel, v, parentGroup);
                            break;
                        case GroupOperationType.OrderChange:
                            GroupOrderChange(v, parentGroup);
                            break;
                    }
                }
                else
                {
                    if (v.OperationType == GroupOperationType.Delete)
                    {
                        var unGroupFolder = groupModel?.Children.FirstOrDefault(i => i.Name == Ungrouped);
                        if (unGroupFolder?.Children?.All(k => k.Id != v.Id) == true) unGroupFolder.Children.Add(v);
                    }
                }
            });
        }

        /// <summary>
        /// Changes only the Order of the matching direct child. Siblings are not renumbered.
        /// </summary>
        private static void GroupOrderChange(ResourceGroupModel v, ResourceGroupModel parentGroup)
        {
            var group = parentGroup.Children?.FirstOrDefault(p => p.Id == v.Id);
            if (group != null) group.Order = v.Order;
        }

        /// <summary>
        /// Finds the current parent through ResourceGroupItemID, not through Id. The node is then
        /// detached from that parent, given the new ParentId and Order, and appended to the new
        /// parent, whose list is created if null. Nothing changes when the node is not found.
        /// </summary>
        private void GroupParentUpdate(ResourceGroupModel groupModel, ResourceGroupModel v, ResourceGroupModel parentGroup)
        {
            var parentResGroup = GetParentGroupByItemId(v.ResourceGroupItemID, groupModel);
            var resGroup = parentResGroup?.Children?.FirstOrDefault(p => p.Id == v.Id);
            if (resGroup != null)
            {
                parentResGroup.Children.Remove(resGroup);
                parentGroup.Children ??= new List<ResourceGroupModel>();
                resGroup.ParentId = v.ParentId;
                resGroup.Order = v.Order;
                parentGroup.Children.Add(resGroup);
            }
        }

        /// <summary>
        /// Renames only a direct child of the given parent.
        /// </summary>
        private static void RenameResourceGroup(ResourceGroupUpdateModel v, ResourceGroupModel parentGroup)
        {
            var resGroup = parentGroup.Children?.FirstOrDefault(p => p.Id == v.Id);
            if (resGroup != null) resGroup.Name = v.Name;
        }

        /// <summary>
        /// Removes only a direct child whose Id matches. Deeper descendants are not searched.
        /// </summary>
        private void DeleteResourceGroup(ResourceGroupModel v, ResourceGroupModel parentGroup)
        {
            var resGroup = parentGroup.Children?.FirstOrDefault(p => p.Id == v.Id);
            if (resGroup != null) parentGroup.Children.Remove(resGroup);
        }

        /// <summary>
        /// Adding is idempotent: a group whose Id already exists under the parent is left as it is.
        /// </summary>
        private void AddResourceGroup(ResourceGroupModel v, ResourceGroupModel parentGroup)
        {
            // A parent whose Children list is null counts as having no match, so the list is
            // created and the group is added.
            if (!(parentGroup?.Children?.Any(c => c.Id == v.Id) ?? false))
            {
                parentGroup.Children ??= new List<ResourceGroupModel>();
                parentGroup.Children.Add(v);
            }
        }

        /// <summary>
        /// Depth first, returning the first node whose Id equals parentId. A node whose Children is
        /// null ends its branch.
        /// </summary>
        private ResourceGroupModel GetParentGroup(Guid? parentId, ResourceGroupModel groupModel)
        {
            if (groupModel == null && parentId == null || groupModel?.Id == parentId) return groupModel;
            if (groupModel.Children == null) return null;
            foreach (var resChild in groupModel.Children)
            {
                var res = GetParentGroup(parentId, resChild);
                if (res != null) return res;
            }

            return null;
        }

        /// <summary>
        /// Returns the node that holds a direct child with the given item id, searching depth
        /// first. Nodes without children are never returned.
        /// </summary>
        private ResourceGroupModel GetParentGroupByItemId(Guid? itemId, ResourceGroupModel groupModel)
        {
            if (groupModel.Children?.Any() ?? false)
            {
                if (groupModel.Children.Any(v => v.ResourceGroupItemID == itemId)) return groupModel;
                foreach (var resChild in groupModel.Children)
                {
                    var res = GetParentGroupByItemId(itemId, resChild);
                    if (res != null) return res;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies the offline, device-URL, show-on-map and icon flags from the current model onto
        /// the incoming one and returns the incoming instance, so these local values survive an
        /// update.
        /// </summary>
        private ResourceModel ReconcileResource(ResourceModel model, ResourceModel updatedModel)
        {
            updatedModel.IsOffline = model.IsOffline;
            updatedModel.UseDeviceUrl = model.UseDeviceUrl;
            updatedModel.CanShowOnMap = model.CanShowOnMap;
            updatedModel.ChangeIcon = model.ChangeIcon;
            return updatedModel;
        }

        /// <summary>
        /// Source types whose change events are applied to resource models. AlarmMonitor is also
        /// accepted separately in HandleChangedResources when ExtraData is missing.
        /// </summary>
        private bool ValidateChangeResource(SourceType resourceType)
        {
            switch (resourceType)
            {
                case SourceType.AlarmMonitor:
                case SourceType.FacialRecognitionCritical:
                case SourceType.LPRSensor:
                case SourceType.LPRSensorYellow:
                case SourceType.LPRSensorRed:
                case SourceType.LPRSensorNone:
                case SourceType.InternetGateway:
                case SourceType.EventSource:
                case SourceType.General:
                case SourceType.SystemError:
                case SourceType.View:
                case SourceType.Map:
                case SourceType.Tour:
                case SourceType.Url:
                case SourceType.Procedure:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Source types handled on delete. Besides the change set, it accepts FacialRecognition,
        /// RelayOutput, Device and PartnerDetails.
        /// </summary>
        private bool ValidateResource(SourceType resourceType)
        {
            switch (resourceType)
            {
                case SourceType.AlarmMonitor:
                case SourceType.InternetGateway:
                case SourceType.EventSource:
                case SourceType.General:
                case SourceType.SystemError:
                case SourceType.LPRSensor:
                case SourceType.FacialRecognition:
                case SourceType.LPRSensorYellow:
                case SourceType.LPRSensorRed:
                case SourceType.LPRSensorNone:
                case SourceType.FacialRecognitionCritical:
                case SourceType.View:
                case SourceType.Map:
                case SourceType.Tour:
                case SourceType.Url:
                case SourceType.RelayOutput:
                case SourceType.Device:
                case SourceType.Procedure:
                case SourceType.PartnerDetails:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Live and playback audio or video sources resolve to their DeviceId. Every other type,
        /// listed or not, resolves to the resource's own Id.
        /// </summary>
        private Guid GetResourceId(ResourceModel res)
        {
            switch (res.ResourceType)
            {
                case ResourceType.Tour:
                case ResourceType.Url:
                case ResourceType.View:
                case ResourceType.RelayOutput:
                case ResourceType.Map:
                    return res.Id;
                case ResourceType.VideoSource:
                case ResourceType.AudioSource:
                case ResourceType.PlaybackVideoSource:
                case ResourceType.PlaybackAudioSource:
                    return res.DeviceId;
                default:
                    return res.Id;
            }
        }
        /// <summary>
        /// Returns the HTTP stream URL from the resource service for the given id.
        /// </summary>
        public string GetHttpLiveStreamUrl(Guid id)
        {
            return _resourceService.GetStreamHttpUrl(id);
        }
    }
}
