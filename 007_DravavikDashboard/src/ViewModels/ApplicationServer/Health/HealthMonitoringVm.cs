/*
 * Builds the application server's health tab from a live stream and a one-off load. The
 * constructor caches the server status from its stream. It also subscribes to the AppServer
 * notification stream, whose snapshots become the warning and error rows on the UI thread. Load
 * fetches the free space and the open alarm count in parallel and combines them with the cached
 * status and the server count into four figure rows. Both subscriptions sit in one
 * CompositeDisposable that Dispose releases.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Constants;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;
using Dravavik.Dashboard.ViewModels.RecordingServer.Health;

namespace Dravavik.Dashboard.ViewModels.ApplicationServer.Health
{
    /// <summary>
    /// Health tab of the application server: the server's figures (servers, connection, open
    /// alarms, free space of the destination path) and its active warnings and errors.
    /// </summary>
    public class HealthMonitoringVm : BaseVm
    {
        private readonly IErrorDescriptionProvider _errorDescriptionProvider;
        private readonly IDashboardService _dashboardService;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        /// <summary>
        /// Holds the last value of the server status stream. It stays false, shown as Offline,
        /// until a value arrives.
        /// </summary>
        private bool _isServerOnline;
        private List<HealthData> _healthDataList = new List<HealthData>();
        private ObservableCollection<HealthItemVm> _healthItems = new ObservableCollection<HealthItemVm>();

        public HealthMonitoringVm(IDashboardNotificationService dashboardNotificationService, IErrorDescriptionProvider errorDescriptionProvider,
            IDashboardService dashboardService, IResourceService resourceService, IServerStatusNotifier serverStatusNotifier)
        {
            Header = DashboardConstants.HealthMonitoring;
            _errorDescriptionProvider = errorDescriptionProvider;
            _dashboardService = dashboardService;
            _disposables.Add(serverStatusNotifier.ServerStatus.Subscribe(v => _isServerOnline = v));
            _disposables.Add(dashboardNotificationService.SubscribeHealthStatus(ResourceCategory.AppServer).Subscribe(v =>
            {
                // Each event carries a function that lists every notification of the category.
                // Cleared entries (WarningType None) are dropped, and the rest are sorted by the
                // type's name as text, so Error rows come before Warning rows.
                var items = v.NotificationModelList().Where(k => k.WarningType != WarningType.None).Select(k => new HealthItemVm
                {
                    Id = k.SystemEvent.SourceId,
                    Type = k.WarningType.ToString(),
                    ResourceName = k.SystemEvent.EventSourceName.ToString(),
                    EventStartTime = k.SystemEvent.Time.ToLocalTime().ToString($"{SystemDateFormat} {SystemTimeFormat}"),
                    Remark = _errorDescriptionProvider.GetError(k.SystemEvent.EventType.ToString()),
                    ErrorCode = k.EventSourceKey
                }).OrderBy(k => k.Type).ToList();
                // The stream can fire off the UI thread, so the collection is replaced through the
                // dispatcher. With no current application the rows are not updated.
                Application.Current?.Dispatcher?.InvokeAsync(() => HealthItems = new ObservableCollection<HealthItemVm>(items));
            }));
        }

        public List<HealthData> HealthDataList
        {
            get => _healthDataList;
            set => SetProperty(ref _healthDataList, value);
        }

        public ObservableCollection<HealthItemVm> HealthItems
        {
            get => _healthItems;
            set => SetProperty(ref _healthItems, value);
        }

        public override async void Load()
        {
            try
            {
                var virtualSpaceTask = _dashboardService.GetAppServerVirtualInfo();
                var openAlarmTask = _dashboardService.GetOpenAlarmCount();
                // Both requests run at once. If either fails, WhenAll throws and the empty catch
                // leaves the previous figures in place.
                await Task.WhenAll(virtualSpaceTask, openAlarmTask);
                var virtualSpace = await virtualSpaceTask;
                // A null AppServerInfo counts as 0 servers. A null space result shows N/A,
                // otherwise the raw numbers print without a unit, for example 120.5 / 500.
                HealthDataList = new List<HealthData>
                {
                    new HealthData { Name = "Application Servers", Data = (_dashboardService.AppServerInfo?.Count ?? 0).ToString() },
                    new HealthData { Name = "Status", Data = _isServerOnline ? "Online" : "Offline" },
                    new HealthData { Name = "Open Alarms", Data = (await openAlarmTask).ToString() },
                    new HealthData { Name = "Available Space", Data = virtualSpace == null ? "N/A" : $"{virtualSpace.AvailableSpace} / {virtualSpace.TotalSpace}" },
                };
            }
            catch (Exception)
            {
            }
        }

        public override void CleanUp()
        {
            base.CleanUp();
            HealthDataList = new List<HealthData>();
            // The collection is emptied in place. The next stream event replaces it with a new
            // one.
            HealthItems.Clear();
        }

        public override void Dispose()
        {
            // Ending the subscriptions first stops further status and notification values from
            // reaching this view model.
            _disposables.Dispose();
            base.Dispose();
        }
    }
}
