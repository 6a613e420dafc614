/*
 * Drives one home tile from two streams. The health stream given to the constructor supplies the
 * total through ProcessNotification, on the UI thread when a dispatcher exists. The notification
 * stream subscribed in Initialize is throttled to one second and recounts warnings, errors and
 * affected sources from each snapshot. It stores them in fields that ProcessNotification later
 * reads. Both paths end in AddHealthStatus, which sets the shown counts and the tile state.
 * NavigateCommand asks the run context to open the area's page, passing the ContentType.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Navigation;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels.Home
{
    /// <summary>
    /// Home tile of one dashboard area: the total from the area's health stream, and the healthy,
    /// warning and error counts from the area's active notifications. Clicking it asks the
    /// dashboard to open the area's page.
    /// </summary>
    public class TileVm : BaseVm
    {
        /// <summary>
        /// Holds both stream subscriptions so Dispose can end them together.
        /// </summary>
        protected readonly CompositeDisposable _disposables = new CompositeDisposable();
        protected readonly IDashboardService _dashboardService;
        protected readonly IDashboardNotificationService _dashboardNotificationService;
        protected readonly INavigationService _navigationService;
        protected readonly IResourceService _resourceService;
        /// <summary>
        /// Written by the notification subscription and read by ProcessNotification, so a health
        /// update shows the last counted warnings and errors, which are zero before any
        /// notification.
        /// </summary>
        protected int _warningCount;
        protected int _errorCount;
        /// <summary>
        /// Sources with at least one active warning or error.
        /// </summary>
        protected int _affectedSourceCount;
        /// <summary>
        /// The latest full snapshot of the area's notifications, cleared ones included.
        /// </summary>
        protected List<NotificationModel> _notificationModelList = new List<NotificationModel>();

        public TileVm(ContentType contentType, IDashboardService dashboardService, IObservable<HealthInfo> observable,
            INavigationService navigationService, IDashboardNotificationService dashboardNotificationService,
            IResourceService resourceService)
        {
            ContentType = contentType;
            _dashboardService = dashboardService;
            _navigationService = navigationService;
            _dashboardNotificationService = dashboardNotificationService;
            _resourceService = resourceService;
            Header = contentType.ToString();
            // Initialize is virtual and runs before the health subscription and before any derived
            // constructor body. An override, such as the empty one of the security tile, replaces
            // the notification counting entirely.
            Initialize();
            _disposables.Add(observable.Subscribe(v =>
            {
                // Health values may arrive off the UI thread, so they are queued on the
                // dispatcher, or handled directly when there is no application.
                if (Application.Current?.Dispatcher is { } dispatcher)
                {
                    dispatcher.InvokeAsync(() => ProcessNotification(v));
                }
                else
                {
                    ProcessNotification(v);
                }
            }));
        }

        public ContentType ContentType { get; }

        private int _totalNumber;
        public int TotalNumber
        {
            get => _totalNumber;
            set => SetProperty(ref _totalNumber, value);
        }

        private int _healthyCount;
        public int HealthyCount
        {
            get => _healthyCount;
            set => SetProperty(ref _healthyCount, value);
        }

        private int _warningNumber;
        public int WarningCount
        {
            get => _warningNumber;
            set => SetProperty(ref _warningNumber, value);
        }

        private int _errorNumber;
        public int ErrorCount
        {
            get => _errorNumber;
            set => SetProperty(ref _errorNumber, value);
        }

        private HealthStatus _status;
        public HealthStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        private ICommand _navigateCommand;
        /// <summary>
        /// The content type goes in as a nullable ContentType under the ContentType key. With no
        /// RunContext a click does nothing.
        /// </summary>
        public ICommand NavigateCommand => _navigateCommand ??= new DelegateCommand(() =>
            RunContext?.RequestNavigation(new NavigationParameters { { "ContentType", (ContentType?)ContentType } }));

        /// <summary>
        /// Counts the active notifications of the tile's area: each warning and error once, and
        /// the sources that have any of them.
        /// </summary>
        protected virtual void Initialize()
        {
            _disposables.Add(_dashboardNotificationService.SubscribeHealthStatus(GetResourceCategory(ContentType))
                .Throttle(TimeSpan.FromSeconds(1)).Subscribe(v =>
                {
                    _notificationModelList = v.NotificationModelList();
                    // Cleared notifications (WarningType None) are left out of every count.
                    var active = _notificationModelList.Where(k => k.WarningType != WarningType.None).ToList();
                    _warningCount = active.Count(k => k.WarningType == WarningType.Warning);
                    _errorCount = active.Count(k => k.WarningType == WarningType.Error);
                    // Grouping by source Id counts a source with both a warning and an error once.
                    // For example, total 10 with two warnings on one source and an error on
                    // another gives 2 affected and 8 healthy. Notifications whose Id is null form
                    // one group.
                    _affectedSourceCount = active.GroupBy(k => k.Id).Count();
                    // TotalNumber is the last total from the health stream, read here on the
                    // throttle's thread.
                    var modelItem = new HealthInfo
                    {
                        ErrorCount = _errorCount,
                        TotalCount = TotalNumber,
                        WarningCount = _warningCount,
                        OkCount = TotalNumber - _affectedSourceCount,
                    };
                    // Unlike the constructor path, when there is no current application this
                    // update is skipped rather than run directly.
                    Application.Current?.Dispatcher.InvokeAsync(() =>
                    {
                        HealthyCount = TotalNumber - _affectedSourceCount;
                        AddHealthStatus(modelItem, _notificationModelList, ContentType);
                    });
                }));
        }

        /// <summary>
        /// The stream gives the total; the counts come from the last notification snapshot.
        /// </summary>
        protected virtual void ProcessNotification(HealthInfo v)
        {
            TotalNumber = v.TotalCount;
            // The stream's own warning and error counts are replaced by the last notification
            // counts before display.
            v.WarningCount = _warningCount;
            v.ErrorCount = _errorCount;
            // For example, a total of 10 with 3 affected sources shows 7 healthy.
            HealthyCount = TotalNumber - _affectedSourceCount;
            AddHealthStatus(v, _notificationModelList, ContentType);
        }

        /// <summary>
        /// Shows the counts of info: errors make the tile Errors, else warnings make it Warnings.
        /// </summary>
        protected void AddHealthStatus(HealthInfo info, List<NotificationModel> notifications, ContentType contentType)
        {
            WarningCount = info.WarningCount;
            ErrorCount = info.ErrorCount;
            // Errors outrank warnings, so 1 error and 5 warnings give Errors, 0 and 5 give
            // Warnings, and 0 and 0 give Healthy.
            Status = info.ErrorCount > 0 ? HealthStatus.Errors : info.WarningCount > 0 ? HealthStatus.Warnings : HealthStatus.Healthy;
        }

        /// <summary>
        /// The mapping is shared with the gateway view model, so both map each ContentType to the
        /// same category.
        /// </summary>
        public static ResourceCategory GetResourceCategory(ContentType contentType) => InternetGateway.GatewayVm.GetResourceCategory(contentType);

        public override void CleanUp()
        {
            base.CleanUp();
            _notificationModelList = new List<NotificationModel>();
            _affectedSourceCount = 0;
            TotalNumber = 0;
            HealthyCount = 0;
            // An empty HealthInfo sets the shown warning and error counts to zero and the state to
            // Healthy.
            AddHealthStatus(new HealthInfo(), _notificationModelList, ContentType);
        }

        public override void Dispose()
        {
            // Disposing the subscriptions stops both streams from delivering further values to the
            // tile.
            _disposables.Dispose();
            base.Dispose();
        }
    }
}
