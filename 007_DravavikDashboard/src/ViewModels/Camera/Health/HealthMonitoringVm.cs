/*
 * Keeps a sorted list of camera health warnings, fed by three subscriptions. Authorization changes
 * decide whether a row may open device configuration. Device deletions drop the rows of deleted
 * devices. Camera health events add or remove rows. HealthMonitors holds the event source keys
 * that have been seen and is changed both from the task pool and from the dispatcher, while
 * DeviceNotificationCollection is changed only on the dispatcher. Each health event is turned into
 * lists of rows to remove and rows to add, and both lists are applied in one dispatcher call.
 * CleanUp empties rows and keys together, and Dispose ends the subscriptions.
 */
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Notifications;
using System.Reactive.Linq;
using System.ComponentModel;
using Prism.Navigation;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using System.Collections.Concurrent;
using System.Reactive.Disposables;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Models.Resources;
using System.Reactive.Concurrency;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.UI.ViewModels;
using DynamicData;
using System.Reactive;
using System.Windows;
using System.Windows.Threading;

namespace Dravavik.Dashboard.ViewModels.Camera.Health
{
    class HealthMonitoringVm : BaseVm
    {
        private readonly IDashboardService _dashboardService;
        private readonly IErrorDescriptionProvider _errorDescriptionProvider;
        private readonly INavigationService _navigationService;
        private readonly IResourceService _resourceService;
        private readonly CollectionView _view;

        /// <summary>
        /// Used as a concurrent set: every value is string.Empty and only the keys, the event
        /// source keys, matter.
        /// </summary>
        public ConcurrentDictionary<string, string> HealthMonitors = new ConcurrentDictionary<string, string>();
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private ObservableCollection<HealthItemVm> _deviceNotificationCollection = new ObservableCollection<HealthItemVm>();
        private bool _allowNavigateToDevices;
        private ICommand _navigateToDeviceCommand;
        /// <summary>
        /// Set on the first event a detached view receives, so the full replay from the master
        /// happens only once.
        /// </summary>
        private bool _initialLoadForDetachedVm;


        public HealthMonitoringVm(IDashboardNotificationService dashboardNotificationService, IAuthZService authZService, IErrorDescriptionProvider descriptionProvider,
            IResourceService resourceService, INavigationService navigationService, IDashboardService dashboardService)
        {
            _authZService = authZService;
            _resourceService = resourceService;
            _navigationService = navigationService;
            _dashboardService = dashboardService;
            _errorDescriptionProvider = descriptionProvider;
            Header = "Health Monitoring";
            IconKey = "M27 8.5c0 .67-.55 1.214-1.227 1.214h-6.137a1.23 1.23 0 0 1-1.02-.54l-1.064-1.58-2.889 8.574A1.226 1.226 0 0 1 13.5 17h-.047a1.224 1.224 0 0 1-1.143-.92L9.649 5.554l-1.122 3.33c-.167.496-.635.83-1.163.83H1.227A1.22 1.22 0 0 1 0 8.5c0-.67.55-1.214 1.227-1.214H6.48L8.655.829a1.23 1.23 0 0 1 2.354.09l2.66 10.526 2.35-6.973a1.23 1.23 0 0 1 2.184-.29l2.09 3.103h5.48A1.22 1.22 0 0 1 27 8.499";

            // Every value on the authorization stream makes ValidateAuthZ read the current
            // navigation permission again.
            _subscriptions.Add(GetAuthZStream().Subscribe(ValidateAuthZ));
            _subscriptions.Add(_resourceService.DeviceUpdateStream.Subscribe(ProcessDeviceUpdateNotification));
            // Health events are observed on the task pool, so the lookups in ProcessNotification
            // run off the UI thread. Only the row lookup and the collection changes are marshalled
            // to the dispatcher.
            _subscriptions.Add(dashboardNotificationService.SubscribeHealthStatus(GetResourceCategory(ContentType.Device)).ObserveOn(TaskPoolScheduler.Default).Subscribe(ProcessNotification));

            // The sorting view is bound to this collection instance, so rows are added and removed
            // in place; if the collection were replaced through the setter, the sort would stay on
            // the old instance.
            _view = (CollectionView)CollectionViewSource.GetDefaultView(DeviceNotificationCollection);
            // Rows sort by Type first, then by ResourceName, so two rows with the same Type appear
            // in name order.
            _view.SortDescriptions.Add(new SortDescription("Type", ListSortDirection.Ascending));
            _view.SortDescriptions.Add(new SortDescription("ResourceName", ListSortDirection.Ascending));
        }


        public ObservableCollection<HealthItemVm> DeviceNotificationCollection
        {
            get { return _deviceNotificationCollection; }
            set { SetProperty(ref _deviceNotificationCollection, value); }
        }

        public ICommand NavigateToDeviceCommand => _navigateToDeviceCommand ?? (_navigateToDeviceCommand =
           new DelegateCommand<HealthItemVm>(ExecuteNavigateToDeviceCommand));

        /// <summary>
        /// ContentType values not listed fall back to Camera; this view subscribes with Device,
        /// which also maps to Camera.
        /// </summary>
        public static ResourceCategory GetResourceCategory(ContentType contentType)
        {
            switch (contentType)
            {
                case ContentType.AppServer:
                    return ResourceCategory.AppServer;
                case ContentType.Nvr:
                    return ResourceCategory.NVR;
                case ContentType.Device:
                    return ResourceCategory.Camera;
                case ContentType.Gateway:
                    return ResourceCategory.Gateway;
                case ContentType.Security:
                    return ResourceCategory.Security;
                default:
                    return ResourceCategory.Camera;
            }
        }
        /// <summary>
        /// Rows and keys are cleared together, so a later event from a source that had a row is
        /// treated as new again.
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();

            DeviceNotificationCollection.Clear();
            HealthMonitors.Clear();
        }

        /// <summary>
        /// Unloading discards rows and keys, but the subscriptions stay active, so new events fill
        /// the list again.
        /// </summary>
        public override void UnLoad()
        {
            CleanUp();
        }

        public override void Dispose()
        {
            base.Dispose();
            
            // This ends the authorization, device update and health subscriptions.
            _subscriptions?.Dispose();
        }
        private void ExecuteNavigateToDeviceCommand(HealthItemVm itemVm)
        {
            // When navigation is not allowed, the command does nothing.
            if (_allowNavigateToDevices)
            {
                var navigationParam = new NavigationParameters
                {
                    { "id", itemVm.Id },
                    { "configType", ConfigTypeEnum.Network }
                };

                _navigationService.Navigate(Modules.ConfigModule, navigationParam, RegionNames.MainView);
            }
        }

        private string GetRemark(SystemEvent systemEvent)
        {
            var errorCode = systemEvent.GetKeyValue("ErrorCode")?.Value;

            // A non-blank ErrorCode value from the event is localized; otherwise the description
            // is looked up by the event type name.
            return !string.IsNullOrWhiteSpace(errorCode) ? _localeService.GetLocaleString(errorCode) : _errorDescriptionProvider.GetError(systemEvent.EventType.ToString());
        }

        private void ProcessDeviceUpdateNotification(NotificationPayload<Device> payload)
        {
            // Only deletions are handled; other device update types are ignored.
            if (payload.NotificationType == NotificationType.Deleted)
            {
                Application.Current?.Dispatcher?.InvokeAsync(() =>
                {
                    // ToList copies the matching rows first, because removing items from an
                    // ObservableCollection while enumerating it throws.
                    DeviceNotificationCollection.Where(v => v.Id == payload.Item.Id).ToList().ForEach(v =>
                    {
                        DeviceNotificationCollection.Remove(v);
                        // The key is removed with the row, so a later event from that source can
                        // create a row again.
                        HealthMonitors.TryRemove(v.ErrorCode, out _);
                    });
                });
            }
        }

        /// <summary>
        /// Rows are gathered off the UI thread and then applied in one dispatcher call. Any
        /// exception, including one raised inside the dispatcher call, is caught and discarded.
        /// </summary>
        private async void ProcessNotification(Dashboard.Models.NotificationPayload k)
        {
            try
            {
                var toRemove = new List<HealthItemVm>();
                var toAdd = new List<HealthItemVm>();

                if (!IsMasterVm && !_initialLoadForDetachedVm)
                {
                    //When a Detached ViewModel is created, it contains no data
                    //so we need to load all data from the master, then subsequent changes after that will be processed by the notification
                    _initialLoadForDetachedVm = true;

                    // A detached view replays the master's full list of models once; after that,
                    // each event is processed as a single model.
                    k.NotificationModelList.Invoke().ForEach(v =>
                    {
                        ProcessNotification(v, toRemove, toAdd);
                    });
                }
                else
                {
                    ProcessNotification(k.NotificationModel, toRemove, toAdd);
                }

                // When nothing changed, no dispatcher call is made.
                if (!toRemove.Any() && !toAdd.Any())
                {
                    return;
                }

                // Without a running application there is no dispatcher, and the gathered rows are
                // dropped.
                var dispatcher = Application.Current?.Dispatcher;

                if (dispatcher != null)
                {
                    // The call is awaited, so an exception thrown on the dispatcher comes back
                    // into the try block.
                    await dispatcher.InvokeAsync(() =>
                    {
                        if (toRemove.Any())
                        {
                            // Removals are applied before additions within the same batch.
                            ListEx.RemoveMany(DeviceNotificationCollection, toRemove);
                        }

                        DeviceNotificationCollection.AddRange(toAdd);
                    });
                }
            }
            catch (Exception)
            {
            }
        }

        private void ProcessNotification(Dashboard.Models.NotificationModel v, List<HealthItemVm> toRemove, List<HealthItemVm> toAdd)
        {
            // Once a source has a row, only a cleared (None) event changes it: the row and its key are
            // removed together. Other warnings from that source are ignored, so the row keeps its
            // first Type and time.
            if (HealthMonitors.ContainsKey(v.EventSourceKey))
            {
                // When the event's device cannot be resolved, the event is ignored and the key is
                // left in place.
                var device = _dashboardService.GetDeviceResourcePair(v.SystemEvent, false).device;
                if (device == null)
                {
                    return;
                }

                // Looked up on the dispatcher behind the rows still queued there for adding, so a row
                // added by an earlier event is found and the collection is not read while it changes.
                var monitorVm = Application.Current?.Dispatcher?.Invoke(() => DeviceNotificationCollection.FirstOrDefault(a => a.ErrorCode == v.EventSourceKey), DispatcherPriority.Normal);
                // Only a None warning clears a row, and only when a row with that key exists.
                if (monitorVm != null && v.WarningType == WarningType.None)
                {
                    toRemove.Add(monitorVm);
                    HealthMonitors.TryRemove(v.EventSourceKey, out _);
                }
            }
            else if (v.Id.HasValue && (v.SystemEvent.Operation == EventOperation.Stop || v.SystemEvent.Operation == EventOperation.Ignore))
            {
                //only checking for stopped and ignore because waiting for reconnect and retrying are not alerts (start and retry) or can't be trusted (restart)
                var notificationModel = v;
                // TryAdd reserves the key atomically, so when two task pool events from one new
                // source race, only the one that wins the add builds a row.
                if (HealthMonitors.TryAdd(notificationModel.EventSourceKey,string.Empty) && notificationModel.WarningType != WarningType.None)
                {
                    var remark = GetRemark(notificationModel.SystemEvent);
                    (Device device, ResourceModel parent) = _dashboardService.GetDeviceResourcePair(notificationModel.SystemEvent, false);

                    if (device != null)
                    {
                        // The resource is looked up by device id, and the row Id falls back to
                        // Guid.Empty when none is found.
                        var resource = _resourceService.DeviceInfo.FirstOrDefault(a => a.Key == device.Id).Value;

                        // The device's own name is used first; the name lookup runs only when Name
                        // is null.
                        var deviceName = device.Name ?? _dashboardService.GetDeviceResourceNames(device.Id, ResourceCategory.Camera);

                        // The event time is converted to local time and formatted with the system
                        // date and time formats. An admin sees the host, or host and parent name
                        // joined by a dash when a resource exists and the parent has a name; for
                        // example, host cam01 with parent Lobby gives "cam01-Lobby". Without a
                        // resource, an admin sees Name, then Host, then "localhost". Other users
                        // see deviceName.
                        toAdd.Add(new HealthItemVm
                        {
                            NavigateToDeviceCommand = NavigateToDeviceCommand,
                            Id = resource?.Id ?? Guid.Empty,
                            Action = "Edit",
                            EventStartTime = notificationModel.SystemEvent.Time.ToLocalTime()
                                .ToString($"{SystemDateFormat} {SystemTimeFormat}"),
                            Remark = remark,
                            ResourceName = _authZService.IsAdmin
                                ? resource != null
                                    ? string.IsNullOrWhiteSpace(parent?.Name)
                                        ? device.EndPoint.Host
                                        : $"{device.EndPoint.Host}-{parent.Name}"
                                    : device.Name ?? device.EndPoint.Host ?? "localhost"
                                : deviceName,
                            Type = notificationModel.WarningType.ToString(),
                            ErrorCode = notificationModel.EventSourceKey
                        });
                    }
                }
            }
        }


        private void ValidateAuthZ(bool v)
        {
            // The bool from the stream is ignored; the permission is read again from the
            // authorization service on each emission.
            _allowNavigateToDevices = _authZService.AllowNetworkDevices;
        }
    }
}
