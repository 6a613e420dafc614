/*
 * Keeps a live list of health alerts for recording NVR servers, sorted by alert type. The
 * constructor sets up two subscriptions. One caches the latest recording-server list in
 * _nvrStreams. The other receives NVR health notifications and, on the UI dispatcher, adds,
 * replaces or drops HealthItemVm rows keyed by each event's source key. HealthMonitors records
 * which keys are shown so repeated notifications do not duplicate rows, GetNvrId and GetRemark
 * turn an event into a server id and display text, and NavigateCommand opens that server's health
 * configuration. CleanUp empties rows and keys, but the subscriptions run until Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Common;
using Prism.Commands;
using Prism.Navigation;
using ReactiveUI;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.Resources;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;
using ResourceCategory = Dravavik.Dashboard.Models.ResourceCategory;
using Dravavik.Common;

namespace Dravavik.Dashboard.ViewModels.RecordingServer.Health;

public class HealthMonitoringVm : BaseVm
{
    public HealthMonitoringVm(
        IDashboardNotificationService dashboardNotificationService,
        IAuthZService authZService, IErrorDescriptionProvider descriptionProvider,
        IResourceService resourceService, INavigationService navigationService)
    {
        _authZService = authZService;
        _navigationService = navigationService;
        _errorDescriptionProvider = descriptionProvider;
        Header = "Health Monitoring";
        IconKey =
            "M27 8.5c0 .67-.55 1.214-1.227 1.214h-6.137a1.23 1.23 0 0 1-1.02-.54l-1.064-1.58-2.889 8.574A1.226 1.226 0 0 1 13.5 17h-.047a1.224 1.224 0 0 1-1.143-.92L9.649 5.554l-1.122 3.33c-.167.496-.635.83-1.163.83H1.227A1.22 1.22 0 0 1 0 8.5c0-.67.55-1.214 1.227-1.214H6.48L8.655.829a1.23 1.23 0 0 1 2.354.09l2.66 10.526 2.35-6.973a1.23 1.23 0 0 1 2.184-.29l2.09 3.103h5.48A1.22 1.22 0 0 1 27 8.499";
        // Each emission replaces the whole cache with only Recording subtype servers, so later id
        // lookups see the most recent snapshot, and a server not yet received resolves to null.
        _disposables.Add(resourceService.NvrStream!.Select(s =>
            s.Where(v => v.ServerSubType == ServerSubType.Recording).ToList()).Subscribe(n =>
        {
            _nvrStreams = n.ToList();
        }));
        _disposables.Add(dashboardNotificationService.SubscribeHealthStatus(GetResourceCategory(ContentType.Nvr))
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(v =>
            {
                // Membership is read before the dispatcher hop, so another queued notification may
                // add the key before this work runs; the TryAdd in the other branch covers that.
                var isAvailable = HealthMonitors.ContainsKey(v.NotificationModel.EventSourceKey);
                // The id and its cached server are resolved here and captured by the dispatched
                // work; res is null when the id is Guid.Empty or not a cached recording server.
                var nvrId = GetNvrId(v.NotificationModel.SystemEvent);
                var res = _nvrStreams?.FirstOrDefault(n => n.Id == nvrId);
                Application.Current?.Dispatcher?.InvokeAsync(() =>
                {
                    // A key already shown replaces its row: a matching row is dropped, and a fresh
                    // row is added whenever the notification has an Id, whatever its operation. A
                    // null Id leaves the row removed.
                    if (isAvailable)
                    {
                        try
                        {
                            var nvr =
                                NvrStatsCollection.FirstOrDefault(a =>
                                    a.ErrorCode == v.NotificationModel.EventSourceKey);
                            // The key is removed only together with a found row; if no row
                            // matches, the key stays, and AddOrUpdate below keeps it when a row is
                            // added.
                            if (nvr != null)
                            {
                                NvrStatsCollection.Remove(nvr);
                                HealthMonitors.TryRemove(v.NotificationModel.EventSourceKey, out _);
                            }

                            if (v.NotificationModel.Id != null)
                            {
                                var remark = GetRemark(v.NotificationModel.SystemEvent);
                                // Non-admins see the model or "N/A"; admins see "host - model",
                                // which becomes " - " when no server is cached, because null
                                // strings concatenate as empty. A time equal to DateTime.MinValue
                                // shows as an empty cell.
                                NvrStatsCollection.Add(new HealthItemVm()
                                {
                                    Id = nvrId,
                                    Action = "edit",
                                    EventStartTime = v.NotificationModel.SystemEvent.Time.Equals(DateTime.MinValue)
                                        ? ""
                                        : v.NotificationModel.SystemEvent.Time.ToLocalTime()
                                            .ToString(SystemDateFormat + " " + SystemTimeFormat),
                                    Remark = remark,
                                    ResourceName = !_authZService.IsAdmin
                                        ? res?.Model ?? "N/A"
                                        : res?.EndPoint?.Host + " - " + res?.Model,
                                    Type = v.NotificationModel.WarningType.ToString(),
                                    ErrorCode = v.NotificationModel.EventSourceKey,
                                    NavigateToDeviceCommand = NavigateCommand
                                });
                                // The values are always empty strings; the dictionary only marks
                                // which keys have a row.
                                HealthMonitors.AddOrUpdate(v.NotificationModel.EventSourceKey, string.Empty,
                                    (_, _) => string.Empty);
                            }
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }
                    else
                    {
                        if (v.NotificationModel.Id != null)
                        {
                            // For a key not yet shown, only Start or Exist operations create a
                            // row; any other operation is ignored.
                            if (v.NotificationModel.SystemEvent.Operation == EventOperation.Start
                                || v.NotificationModel.SystemEvent.Operation == EventOperation.Exist)
                            {
                                var newNotificationItem = v.NotificationModel;
                                try
                                {
                                    // TryAdd returns false if the key was added after isAvailable
                                    // was read, so no duplicate row is created.
                                    if (HealthMonitors.TryAdd(newNotificationItem.EventSourceKey,
                                            string.Empty))
                                    {
                                        // GetRemark uses the generic event text for ArchiveJobFailure
                                        // events without an ErrorCode.
                                        var remark = GetRemark(newNotificationItem.SystemEvent);
                                        NvrStatsCollection.Add(new HealthItemVm()
                                        {
                                            Id = nvrId,
                                            Action = "Edit",
                                            EventStartTime =
                                                v.NotificationModel.SystemEvent.Time.Equals(DateTime.MinValue)
                                                    ? ""
                                                    : v.NotificationModel.SystemEvent.Time.ToLocalTime()
                                                        .ToString(SystemDateFormat + " " + SystemTimeFormat),
                                            Remark = remark,
                                            ResourceName = !_authZService.IsAdmin
                                                ? res?.Model ?? "N/A"
                                                : res?.EndPoint?.Host + " - " + res?.Model,
                                            Type = newNotificationItem.WarningType.ToString(),
                                            ErrorCode = newNotificationItem.EventSourceKey,
                                            NavigateToDeviceCommand = NavigateCommand
                                        });
                                    }
                                }
                                catch (Exception)
                                {
                                    // ignored
                                }
                            }
                        }
                    }

                    // Replacing the collection through the property raises change notification, so
                    // the view shows the new order. Type holds the WarningType name, so rows sort
                    // alphabetically by it, and OrderBy is stable, so equal types keep their
                    // arrival order.
                    NvrStatsCollection =
                        new ObservableCollection<HealthItemVm>(NvrStatsCollection.OrderBy(k => k.Type));
                });
            }));
    }

    /// <summary>
    /// Checks run in a fixed order and the first that matches decides the text: an ErrorCode key
    /// value, then archive, camera, server-switch and version cases, then a generic description of
    /// the event type. A null description becomes an empty string.
    /// </summary>
    private string GetRemark(SystemEvent systemEvent)
    {
        var errorCode = systemEvent.GetKeyValue("ErrorCode")?.Value;
        if (!string.IsNullOrWhiteSpace(errorCode))
        {
            // For these two codes, a source server whose model is "Failover NVR" gets a formatted
            // failover message with its model and host; any other server falls through to the
            // locale string named by the code itself.
            if (errorCode == Constants.DashboardConstants.CommunicationFailure || errorCode == Constants.DashboardConstants.ServerUnauthorized )
            {
                var nvr = _nvrStreams?.FirstOrDefault(v => v.Id == systemEvent.SourceId);
                if (nvr?.Model == "Failover NVR")
                {
                    return string.Format(_localeService.GetLocaleString("failover_server_unauthorized"), nvr.Model,
                        nvr.EndPoint?.Host);
                }
            }
            return _localeService.GetLocaleString(errorCode);
        }

        if (systemEvent.EventType == EventType.ArchiveJobFailure)
        {
            return _errorDescriptionProvider.GetError(systemEvent.EventType.ToString()) ?? "";
        }

        if (systemEvent.EventType == EventType.CameraAccessFailure &&
            (systemEvent.EventState == EventState.I2C || systemEvent.EventState == EventState.Set))
        {
            // A camera access failure in state I2C or Set reads as offline.
            return _localeService.GetLocaleString("offline");
        }

        if (systemEvent is { EventType: EventType.ServerAccessFailure })
        {
            // If the source server is not cached, this case falls through to the checks below.
            var nvr = _nvrStreams?.FirstOrDefault(v => v.Id == systemEvent.SourceId);
            if (nvr != null)
            {
                var bHost = nvr.EndPoint?.Host;
                var rNvrid = systemEvent.GetKeyValue("NvrId")?.Value;
                // The other host is found by comparing each cached id's string form with the
                // "NvrId" key value; when nothing matches, aHost is null and leaves a blank in the
                // message.
                var aHost = _nvrStreams?.FirstOrDefault(v => v.Id.ToString() == rNvrid)?.EndPoint?.Host;
                return
                    $"{_localeService.GetLocaleString("rnvr_switch_msg_part_1")} {aHost} {_localeService.GetLocaleString("rnvr_switch_msg_part_2")} {bHost} {_localeService.GetLocaleString("rnvr_switch_msg_part_3")}";
            }
        }
        if (systemEvent.EventType == EventType.NvrVersionMismatch && systemEvent.SourceType == SourceType.AppServer)
        {
            return _errorDescriptionProvider.GetError("nvr_version_is_newer");
        }
        // Example: for a TimeSyncFailure with first extra value "X", the description is a format
        // template with X put in {0}. For a type outside those three, the result is the
        // description, a space, then "X".
        var message = (systemEvent.ExtraData is { Length: > 0 })
            ? (systemEvent.EventType == EventType.GatewayAccessFailure ||
               systemEvent.EventType == EventType.TimeSyncFailure ||
               systemEvent.EventType == EventType.StreamAccessFailure
                   ? string.Format(_errorDescriptionProvider.GetError(systemEvent.EventType.ToString()),
                       systemEvent.ExtraData[0]?.Value)
                   : _errorDescriptionProvider.GetError(systemEvent.EventType.ToString()) + " " +
                     (systemEvent.ExtraData[0]?.Value ?? string.Empty))
            : _errorDescriptionProvider.GetError(systemEvent.EventType.ToString());
        return message ?? "";
    }

    /// <summary>
    /// The server id comes from the first rule that applies: the source id for app-server events,
    /// then the second extra data entry, then the server id inside an archive job's JSON. Otherwise
    /// the result is Guid.Empty.
    /// </summary>
    private Guid GetNvrId(SystemEvent v)
    {
        if (v.SourceType == SourceType.AppServer)
        {
            return v.SourceId;
        }

        if (v.ExtraData?.Length > 1)
        {
            // The second extra data value is parsed as a GUID string.
            return new Guid(v.ExtraData[1].Value);
        }

        if (v.EventType == EventType.ArchiveJobFailure)
        {
            var jobString = v.GetObject()?.Value;
            if (jobString != null)
            {
                var job = Newtonsoft.Json.JsonConvert.DeserializeObject<ArchiveJob>(jobString);
                // The job counts only if its Name equals "ArchiveJob" and it carries Data; a
                // missing ServerId yields Guid.Empty.
                if (job is { Name: nameof(ArchiveJob), Data: not null })
                {
                    return new Guid(job.Data.ServerId ?? Guid.Empty.ToString());
                }
            }
        }

        return Guid.Empty;
    }

    /// <summary>
    /// Created once on first use and shared by every row; Prism passes the clicked row as the
    /// command parameter.
    /// </summary>
    public ICommand NavigateCommand =>
        _navigateCommand ?? (_navigateCommand = new DelegateCommand<HealthItemVm>(ExecuteNavigateCommand));

    private void ExecuteNavigateCommand(HealthItemVm itemVm)
    {
        // The config module receives the row's server id and opens the NVR recording health view
        // in the main region.
        NavigationParameters navigationParameters = new()
        {
            { "id", itemVm.Id },
            { "configType", ConfigTypeEnum.NvrRecordingHealth }
        };

        _navigationService.Navigate(Modules.ConfigModule, navigationParameters,
            RegionNames.MainView);
    }

    public ObservableCollection<HealthItemVm> NvrStatsCollection
    {
        get => _nvrStatics;
        set => SetProperty(ref _nvrStatics, value);
    }
    private List<Nvr> _nvrStreams = new();

    /// <summary>
    /// Content types without a mapping fall back to Camera.
    /// </summary>
    public static ResourceCategory GetResourceCategory(ContentType contentType)
    {
        return contentType switch
        {
            ContentType.AppServer => ResourceCategory.AppServer,
            ContentType.Nvr => ResourceCategory.NVR,
            ContentType.Device => ResourceCategory.Camera,
            ContentType.Gateway => ResourceCategory.Gateway,
            ContentType.Security => ResourceCategory.Security,
            _ => ResourceCategory.Camera
        };
    }

    /// <summary>
    /// Clearing the keys together with the rows means later notifications for those sources are
    /// treated as new; the subscriptions stay active.
    /// </summary>
    public override void CleanUp()
    {
        base.CleanUp();
        NvrStatsCollection.Clear();
        HealthMonitors.Clear();
    }

    public override void Dispose()
    {
        base.Dispose();
        // Ends both constructor subscriptions, so no more notifications or server lists reach this
        // instance.
        _disposables?.Dispose();
    }

    private ICommand _navigateCommand;
    private ObservableCollection<HealthItemVm> _nvrStatics = new();
    private readonly INavigationService _navigationService;
    private readonly IErrorDescriptionProvider _errorDescriptionProvider;
    /// <summary>
    /// Works as a concurrent set of event source keys that currently have a row in
    /// NvrStatsCollection.
    /// </summary>
    public ConcurrentDictionary<string, string> HealthMonitors = new();
    private readonly CompositeDisposable _disposables = new();
}
