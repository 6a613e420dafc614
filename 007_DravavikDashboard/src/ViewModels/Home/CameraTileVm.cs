/*
 * Turns throttled health notifications for the tile's resource category into warning, error and
 * healthy counts for a camera tile. Initialize subscribes, and for each snapshot it recounts
 * events per device and posts the result to the UI thread. ProcessNotification takes the total
 * from its HealthInfo and, except for Security, overwrites the counts with the ones Initialize
 * stored in shared fields. CleanUp clears the warning and error counters.
 */
using System.Reactive.Linq;
using System.Windows;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels.Home
{
    public class CameraTileVm : TileVm
    {
        public CameraTileVm(ContentType contentType, IDashboardService dashboardService,
            IObservable<HealthInfo> observable, Common.Contracts.INavigationService navigationService,
            IDashboardNotificationService dashboardNotificationService, IResourceService resourceService) :
            base(contentType, dashboardService, observable, navigationService, dashboardNotificationService, resourceService)
        {
        }
        List<ResourceModel> _resources;
        protected override void Initialize()
        {
            // Throttle waits until no snapshot has arrived for one second and then passes on only
            // the latest, so a burst of updates yields one recount.
            _disposables.Add(_dashboardNotificationService.SubscribeHealthStatus(TileVm.GetResourceCategory(ContentType)).Throttle(TimeSpan.FromSeconds(1)).Subscribe(async v =>
            {
                // Counts are rebuilt from scratch for each snapshot rather than accumulated.
                _warningCount = 0;
                _errorCount = 0;
                _notificationModelList = v.NotificationModelList();
                // warningDevices holds devices with only warnings, errorDevices those with any
                // error. An error moves a device out of warningDevices, and later warnings for it
                // are skipped. Example: A warns then errs, B warns: warningDevices {B},
                // errorDevices {A}, 2 affected devices.
                var warningDevices = new Dictionary<Guid, Models.NotificationModel>(1);
                var errorDevices = new Dictionary<Guid, Models.NotificationModel>(1);
                _notificationModelList.ForEach(k =>
                {
                    var deviceInfo = _dashboardService.GetDeviceResourcePair(k.SystemEvent);
                    // Events whose source maps to no device are left out of every count.
                    if (deviceInfo.Item1 is not null)
                    {
                        if (k.WarningType == WarningType.Warning)
                        {
                            // This counts events, not devices: two warnings from one device give 2
                            // here but only one affected device.
                            _warningCount++;
                            if (!errorDevices.ContainsKey(deviceInfo.Item1.Id))
                            {
                                warningDevices.TryAdd(deviceInfo.Item1.Id, k);
                            }
                        }
                        else if (k.WarningType == WarningType.Error)
                        {
                            _errorCount++;
                            // TryAdd keeps the first error event per device; later errors for that
                            // device only raise the count.
                            errorDevices.TryAdd(deviceInfo.Item1.Id, k);
                            warningDevices.Remove(deviceInfo.Item1.Id);
                        }
                    }
                });
                _affectedSourceCount = warningDevices.Count + errorDevices.Count;
                // Subtracts affected devices from the total. Example: total 10,
                // 2 affected devices give 10 - 2 = 8.
                var okCount = TotalNumber - _affectedSourceCount;
                var modelItem = new HealthInfo()
                {
                    ErrorCount = _errorCount,
                    TotalCount = TotalNumber,
                    WarningCount = _warningCount,
                    OkCount = okCount,
                };
                // Properties bound to the view are set on the dispatcher; with no current
                // Application nothing is posted.
                Application.Current?.Dispatcher.InvokeAsync(() =>
                  {
                      HealthyCount = okCount;
                      AddHealthStatus(modelItem, _notificationModelList, ContentType);
                  });
            }));
        }

        /// <summary>
        /// The total comes from the incoming HealthInfo, while the warning and error counts come
        /// from the last recount. Example: a total of 12 with 3 affected devices gives a healthy
        /// count of 9.
        /// </summary>
        protected override void ProcessNotification(HealthInfo v)
        {
            TotalNumber = v.TotalCount;
              if (ContentType != ContentType.Security)
            {
                v.WarningCount = _warningCount;
                v.ErrorCount = _errorCount;
                HealthyCount = TotalNumber - _affectedSourceCount;
            }
            AddHealthStatus(v, _notificationModelList, ContentType);
        }
        public override void CleanUp()
        {
            base.CleanUp();
            // Resets the counters after the base cleanup, so ProcessNotification reports zero
            // warnings and errors until the next recount.
            _warningCount = 0; _errorCount = 0;
        }

    }
}
