/*
 * Hosts the application-server section of the dashboard: a tile fed by the server health stream
 * and two child views, health monitoring and statistics, of which one is shown at a time. The
 * constructor stores its services and calls Load, which builds the children and selects the first
 * one. SelectCommand swaps the shown child. Lifecycle events are forwarded to the children and the
 * tile: each child reloads whenever the section becomes selected, all are cleaned up on logout,
 * and all are disposed before the base on Dispose.
 */
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.ViewModels.Home;


namespace Dravavik.Dashboard.ViewModels.ApplicationServer
{
    public class AppServerVm : ContentVm
    {
        IResourceService                _resourceService;
        private readonly INotificationService _notificationService;
        IDashboardService               _dashboardService;
        IDashboardNotificationService   _dashboardNotification;
        IWebApiClient                           _webApiClient;
        IFileService                            _fileservice;
        private readonly IErrorDescriptionProvider _errorDescriptionProvider;
        private readonly IServerStatusNotifier _serverStatusNotifier;
        public    int                             _totalNumber;
        public    Health.HealthMonitoringVm       healthMonitoringVm { get; set; }
        public    TileVm                          TileVm { get; set; }

        public int TotalNumber
        {
            get { return _totalNumber; }
            set { SetProperty(ref _totalNumber, value); }
        }

        public AppServerVm(IWebApiClient webApiClient, IDashboardNotificationService dashboardNotificationService,
                           IDashboardService dashboardService, INavigationService navigationService,IResourceService resourceService, 
                           INotificationService notificationService, IFileService fileService, IErrorDescriptionProvider errorDescriptionProvider, 
                           IServerStatusNotifier serverStatusNotifier)
        {
            _fileservice = fileService;
            _errorDescriptionProvider = errorDescriptionProvider;
            _dashboardNotification = dashboardNotificationService;
           
            _resourceService = resourceService;
            _notificationService = notificationService;
            _dashboardService = dashboardService;
            _serverStatusNotifier = serverStatusNotifier;
            // The tile gets the server health stream directly from the dashboard service, so it
            // follows server health on its own, apart from the child views.
            TileVm = new TileVm(ContentType.AppServer, dashboardService, dashboardService.AppServerHealthStream, navigationService, dashboardNotificationService, resourceService);
            _webApiClient = webApiClient;
            Order = 2;
            DisplayName = "Application Server";
            ContentType = ContentType.AppServer;
            IconKey     = Common.UI.Helpers.IconKeys.ApplicationServerIcon;

            // Load must stay after the field assignments, because it hands _dashboardNotification,
            // _errorDescriptionProvider and the other stored services to the children; called
            // earlier, they would receive nulls.
            Load();
        }

        BaseVm _selectedContent;
        public BaseVm SelectedContent
        {
            get => _selectedContent;

            set
            {
                SetProperty(ref _selectedContent, value, () =>
                {
                    return;
                });
            }
        }


        List<BaseVm> _appServerVms;

        public  List<BaseVm> AppServerVms
        {
            get => _appServerVms;
            set
            {
                SetProperty(ref _appServerVms , value);
            }
        }

        
        void Load()
        {
            // The list order fixes what is shown first: index 0 is the health monitoring view and
            // index 1 the statistics view.
            AppServerVms = new List<BaseVm>
            {
                new Health.HealthMonitoringVm(_dashboardNotification, _errorDescriptionProvider,
                    _dashboardService , _resourceService,_serverStatusNotifier),
                new Statistics.StatisticsVm(_dashboardService, _resourceService, _notificationService, _fileservice)
            };
            // Selecting index 0 means the section always opens on health monitoring after Load.
            SelectedContent = AppServerVms[0];
        }

       

        private System.Windows.Input.ICommand _selectCommand;
        /// <summary>
        /// The command is created on first read and then reused; its parameter is the child view
        /// passed from the view, which becomes SelectedContent unchanged.
        /// </summary>
        public System.Windows.Input.ICommand SelectCommand => _selectCommand ?? (_selectCommand = new Prism.Commands.DelegateCommand<BaseVm>(ExecuteSelectCommand));

        void ExecuteSelectCommand(BaseVm settingBaseVm)
        {
            SelectedContent = settingBaseVm;
        }

       
        protected override void OnSelectionChange()
        {
            base.OnSelectionChange();

            // Only the change to selected reloads the children; a change to deselected does
            // nothing here beyond the base handling.
            if (IsSelected)
            {
                AppServerVms.ForEach(v =>
                {
                    v.Load();
                });
            }
        }

        public override void Dispose()
        {
            // Children are disposed before the tile and the base, and the null check skips them if
            // AppServerVms has been set to null.
            AppServerVms?.ForEach(v =>
            {
                v.Dispose();
            });

            TileVm.Dispose();

            base.Dispose();
        }

        protected override void OnLogout()
        {
            base.OnLogout();

            // On logout the children and the tile are cleaned up but not disposed, so the same
            // instances stay in AppServerVms for later use.
            AppServerVms?.ForEach(v =>
            {
                v.CleanUp();
            });
            TileVm.CleanUp();
           
        }
    }
}
