/*
 * Turns notifications from the shared notification service into typed observable streams for the
 * configuration module. The constructor makes all subscriptions once. Each handler filters events
 * by type and source and pushes them into subjects. Monitor, gateway and upgrade streams replay
 * their latest value to late subscribers, while rule, RAS switch and quick-start streams replay
 * nothing. Device status and bulk operation subjects are kept per source id in concurrent maps.
 * Both the incoming handlers and the public getters create these entries lazily, so either side
 * may come first. RAS server states are also stored so they can be looked up directly.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Extensions;
using SystemEvent = Dravavik.Common.Models.Notifications.SystemEvent;
using Dravavik.Common.Models;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.Services;

internal class ConfigNotificationService : IConfigNotificationService
{
    private readonly ISystemLogger _logger;
    private readonly INotificationService _notificationService;
    private readonly IScheduleService _scheduleService;
    private readonly IUpgradeService _upgradeService;
    /// <summary>
    /// One subject per bulk operation id, with no replay, so a subscriber only sees events raised
    /// after it subscribed.
    /// </summary>
    private ConcurrentDictionary<Guid, Subject<SystemEvent>> _bulkmap = new();
    /// <summary>
    /// Latest Available or NotAvailable state per RAS server id, written by RasEventReceived and
    /// read by GetRasServerStatus.
    /// </summary>
    private ConcurrentDictionary<Guid, EventState> _serverStatusList = new();
    /// <summary>
    /// Buffer size 1: a new subscriber at once receives the most recent alarm-monitor event
    /// together with its parsed resource, which is null when the payload could not be parsed.
    /// </summary>
    private readonly ReplaySubject<(SystemEvent notificationEvent, ResourceModel alarmContent)> _monitorSubject = new(1);
    private readonly ReplaySubject<GatewayNotificationModel> _internateGatewayUpdateSubject = new(1);
    private Subject<SystemEvent> _quickStartProgress = new();

    /// <summary>
    /// One replay-of-one subject per device id, so a caller of GetDeviceStatus immediately gets the
    /// last status that arrived for that device.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ReplaySubject<SystemEvent>> _deviceStatusCache = new();

    public IObservable<(SystemEvent Event, ResourceModel MonitorModel)> MonitorStream => _monitorSubject;
    public IObservable<GatewayNotificationModel> InternateGatewayUpdateStream => _internateGatewayUpdateSubject;
    public IObservable<SystemEvent> QuickStartProgress => _quickStartProgress;
    public IObservable<SystemEvent> UpgradeAvailableInfo => _upgradeAvailableInfo;
    public IObservable<SystemEvent> UpgradeCompeleteInfo => _upgradeCompeleteInfo;
    public IObservable<SystemEvent> RasSwitchStream => _rasSwitchInfo;
    public IObservable<SystemEvent> RuleInfoStream => _ruleInfoStream;
    private ReplaySubject<SystemEvent> _upgradeAvailableInfo = new(1);
    private ReplaySubject<SystemEvent> _upgradeCompeleteInfo = new(1);
    private Subject<SystemEvent> _rasSwitchInfo = new();
    private Subject<SystemEvent> _ruleInfoStream = new();


    public ConfigNotificationService(INotificationService notificationService, IScheduleService scheduleService, IUpgradeService upgradeService, ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.GetSystemLogger(Common.Modules.ConfigModule);
        _notificationService = notificationService;
        _scheduleService = scheduleService;
        _upgradeService = upgradeService;
        // Subscriptions are set up during construction, so the streams start filling as soon as
        // the service exists.
        RegisterNotification();
    }

    private void RegisterNotification()
    {
        // The alarm-monitor and gateway handlers each subscribe separately to the same
        // notification type and filter on the source type.
        _notificationService.Subscribe(EventType.Notification, true).Where(v => v.SourceType == SourceType.AlarmMonitor).Subscribe(OnAlarmMonitorUpdated);
        _notificationService.Subscribe(EventType.Notification, true).Where(v => v.SourceType == SourceType.InternetGateway).Subscribe(OnInternetGatewayUpdated);
        // ObserveOn moves bulk handling off the publishing thread onto the default scheduler, and
        // it still delivers events to this handler one at a time and in order.
        _notificationService.Subscribe(EventType.BulkOperation, true).ObserveOn(System.Reactive.Concurrency.Scheduler.Default).Subscribe(BulkOperationStatusChanged);

        // The null-conditional checks make a null event compare unequal to both source types, so
        // it is filtered out.
        _notificationService.Subscribe(EventType.Notification, true)
            .Where(e => e?.SourceType == SourceType.MapDevice || e?.SourceType == SourceType.View)
            .Subscribe(v =>
            {
                // Map device changes cause schedule resources to be reloaded and are not
                // forwarded; only View notifications reach RuleInfoStream.
                if (v.SourceType == SourceType.MapDevice)
                {
                    _scheduleService.LoadResources();
                }
                else
                {
                    _ruleInfoStream.OnNext(v);
                }
            });
        _notificationService.Subscribe(EventType.ImportUpdateCompleteProgress, true)
            .Subscribe(v =>
            {
                _quickStartProgress.OnNext(v);
        });

        _notificationService.Subscribe(EventType.DeviceStatus, true).Subscribe(v =>
        {
            // If no one has asked for this device yet, the subject is created here and
            // GetDeviceStatus later returns the same instance with this status buffered.
            if (!_deviceStatusCache.TryGetValue(v.SourceId, out var replaySubject))
            {
                replaySubject = new ReplaySubject<SystemEvent>(1);
                _deviceStatusCache.TryAdd(v.SourceId, replaySubject);
            }
            replaySubject.OnNext(v);
        });

        _notificationService.Subscribe(EventType.UpgradeAvailable, true).ObserveOn(System.Reactive.Concurrency.Scheduler.Default).Subscribe(UpgradeAvailableEventRecieved);
        _notificationService.Subscribe(EventType.UpgradeCompleteInfo, true).ObserveOn(System.Reactive.Concurrency.Scheduler.Default).Subscribe(UpgradeUploadCompleteRecieved);
        _notificationService.Subscribe(EventType.UpgradeFileVerify, true).ObserveOn(System.Reactive.Concurrency.Scheduler.Default).Subscribe(UpgradeFileVerifyRecieved);

        // A second DeviceStatus subscription that keeps only RAS agent events whose state is
        // Available or NotAvailable.
        _notificationService.Subscribe(EventType.DeviceStatus, true)
            .Where(v => v.SourceType == SourceType.RasAgent &&
            (v.EventState == EventState.Available | v.EventState == EventState.NotAvailable))
            .ObserveOn(System.Reactive.Concurrency.Scheduler.Default)
            .Subscribe(RasEventReceived);
    }

    private void RasEventReceived(SystemEvent @event)
    {
        // The state is stored before publishing, so a subscriber that calls GetRasServerStatus
        // from inside its handler already sees the new state.
        _serverStatusList[@event.SourceId] = @event.EventState;
        _rasSwitchInfo.OnNext(@event);
    }

    public EventState GetRasServerStatus(Guid id)
    {
        // Ids that have never reported a state count as NotAvailable.
        return _serverStatusList.TryGetValue(id, out var state) ? state : EventState.NotAvailable;
    }

    private void UpgradeFileVerifyRecieved(SystemEvent obj)
    {
    }

    private void UpgradeUploadCompleteRecieved(SystemEvent obj)
    {
        _upgradeCompeleteInfo.OnNext((obj));
    }

    private void UpgradeAvailableEventRecieved(SystemEvent obj)
    {
        _upgradeAvailableInfo.OnNext(obj);
    }

    /// <summary>
    /// If a status for this id has already arrived, the returned subject replays it at once;
    /// otherwise the subscriber waits for the first one.
    /// </summary>
    public IObservable<SystemEvent> GetDeviceStatus(Guid Id)
    {
        if (!_deviceStatusCache.TryGetValue(Id, out var replaySubject))
        {
            replaySubject = new ReplaySubject<SystemEvent>(1);
            _deviceStatusCache.TryAdd(Id, replaySubject);
        }
        return replaySubject;
    }

    private void OnAlarmMonitorUpdated(SystemEvent v)
    {
        var content = GetResponseFromAlarmPayload(v);
        // The event is published even when content is null, so subscribers must handle a missing
        // resource.
        _monitorSubject.OnNext((v, content));
    }

    private void OnInternetGatewayUpdated(SystemEvent v)
    {
        // Only Update operations are used, and only when they carry a non-null first extra-data
        // value. That value is treated as JSON for a GatewayNotificationModel, and a null result
        // is dropped.
        if (v.Operation == EventOperation.Update && v.ExtraData?.FirstOrDefault()?.Value is not null)
        {
            var payload = v.ExtraData.FirstOrDefault()?.Value;
            var model = JsonConvert.DeserializeObject<GatewayNotificationModel>(payload);
            if (model != null)
            {
                _internateGatewayUpdateSubject.OnNext(model);
            }
        }
    }

    private void BulkOperationStatusChanged(SystemEvent v)
    {
        // If nobody has subscribed to this id yet, the new subject has no observers and this event
        // is lost. A later SubscribeBulkOperation call only sees events that arrive after it.
        if (!_bulkmap.TryGetValue(v.SourceId, out var subject))
        {
            subject = new Subject<SystemEvent>();
            _bulkmap.TryAdd(v.SourceId, subject);
        }
        subject.OnNext(v);
    }

    /// <summary>
    /// The subject keeps no history, so a caller must subscribe before the operation's events
    /// arrive in order to see all of them.
    /// </summary>
    public IObservable<SystemEvent> SubscribeBulkOperation(Guid id)
    {
        if (!_bulkmap.TryGetValue(id, out var subject))
        {
            subject = new Subject<SystemEvent>();
            _bulkmap.TryAdd(id, subject);
        }
        return subject;
    }

    /// <summary>
    /// Reads the event's key/value pair, parses the value as JSON and converts only its top-level
    /// "Data" property. For example, {"Data":{...}} yields a ResourceModel, while an array, a
    /// scalar or a missing "Data" yields null. Parse and conversion errors are logged and also give
    /// null.
    /// </summary>
    public ResourceModel GetResponseFromAlarmPayload(SystemEvent v)
    {
        ResourceModel r = null;
        try
        {
            var keyValue = v.GetObject();
            var payload = keyValue?.Value;

            if (!string.IsNullOrWhiteSpace(payload))
            {
                var jsonObject = JObject.Parse(payload);
                var dataToken = jsonObject.GetValue("Data");

                if (dataToken is JObject dataObject)
                {
                    r = dataObject.ToObject<ResourceModel>();
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Error parsing event payload: " + ex.Message, ex);
        }
        return r;       
    }
}
