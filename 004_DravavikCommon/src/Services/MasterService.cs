/*
 * Starts the client's services and ties their data to the login state. The constructor stores its
 * dependencies and applies the default theme. LoadServices subscribes to the supported-features
 * stream and then starts the services that do not need a login. Each value on that stream is
 * checked against the auth service. If a user is logged in, the resource-holding services load in
 * parallel, export is initialised and the notification sockets start connecting. If a user was
 * logged in on an earlier value but is not now, every cached service is cleared and the player is
 * told of the logoff.
 */
using System;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;

namespace Dravavik.Common.Services
{
    public class MasterService
    {
        private readonly IAuthService _authService;
        private readonly IResourceService _resourceService;
        private readonly IEventAlarmService _eventAlarmService;
        private readonly ISearchProvider _searchProvider;
        private readonly IGenericService _genericService;
        private readonly IExportApiService _exportService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly INotificationService _notificationService;
        private readonly IPlayerService _playerService;
        private readonly IPLCService _plcService;
        private readonly IAlarmService _alarmService;
        private readonly ILicenseService _licenseService;
        private readonly IResourceNotificationService _resourceNotificationService;
        private readonly IVmdcService _vmdcService;
        private readonly IConfigService _configService;
        private readonly INetworkBeater _networkBeater;
        private readonly IAppSettingsProvider _appSettingsProvider;
        private readonly IResourceVmFactory _resourceVmFactory;
        private readonly ILogArchiver _logArchiver;
        private readonly IAppVersionHandler _appVersionHandler;
        /// <summary>
        /// Records whether the last stream value found a logged-in user, so cleanup runs only on a
        /// change from logged in to logged out.
        /// </summary>
        private bool _isLoggedIn = false;

        public MasterService(
            IAuthService authService,
            IResourceService resourceService,
            IEventAlarmService eventAlarmService,
            ISearchProvider searchProvider,
            INotificationService notificationService,
            IGenericService genericService,
            IExportApiService exportService,
            IThemeManager themeManager,
            IAppVersionHandler appVersionHandler,
            IUserSettingsService userSettingsService,
            IPlayerService playerService,
            IPLCService plcService,
            IAlarmService alarmService,
            IResourceNotificationService resourceNotificationService,
            ILicenseService licenseService,
            IConfigService configService,
            INetworkBeater networkBeater,
            IVmdcService vmdcService,
            IAppSettingsProvider appSettingsProvider,
            IResourceVmFactory resourceVmFactory,
            ILogArchiver logArchiver)
        {
            this._userSettingsService = userSettingsService;
            this._authService = authService;
            this._resourceService = resourceService;
            this._eventAlarmService = eventAlarmService;
            this._searchProvider = searchProvider;
            this._notificationService = notificationService;
            this._genericService = genericService;
            this._exportService = exportService;
            this._licenseService = licenseService;
            this._playerService = playerService;
            this._plcService = plcService;
            this._alarmService = alarmService;
            this._configService = configService;
            this._resourceNotificationService = resourceNotificationService;
            this._vmdcService = vmdcService;
            this._appSettingsProvider = appSettingsProvider;
            this._resourceVmFactory = resourceVmFactory;
            this._logArchiver = logArchiver;
            this._appVersionHandler = appVersionHandler;
            // The theme manager is used only here and is not kept, so the default theme is set
            // once, when this service is built.
            themeManager.ApplyTheme(themeManager.DefaultTheme);
            this._networkBeater = networkBeater;
        }

        /// <summary>
        /// Call once at startup; a second call adds another subscription to the features stream and
        /// runs the generic loaders again.
        /// </summary>
        public void LoadServices()
        {
            // The features subscription is set up before the generic loaders run, so values that
            // appear on the stream while those loaders are starting are not missed by this
            // handler.
            this.LoadAuthenticatedData();
            this.LoadGenericData();
        }

        private void LoadAuthenticatedData()
        {
            // Rx does not await an async handler, so a new value can start this lambda again while
            // an earlier load is still running. The value v is passed only to the resource
            // service's loader.
            this._appVersionHandler.SupportedFeaturesStream.Subscribe(async (v) =>
            {
                try
                {
                    if (this._authService.IsLoggedIn)
                    {
                        // The flag is set before loading starts. A logged-out value that arrives
                        // during the load therefore still triggers cleanup.
                        this._isLoggedIn = true;
                            var tasks = new
                            Task[] {
                                    this._resourceService.LoadResources(v),
                                    this._eventAlarmService.LoadResources(),
                                    this._searchProvider.LoadResources(),
                                    this._genericService.LoadResources(),
                                    this._userSettingsService.LoadResources(),
                                    this._alarmService.LoadResources()
                            };
                            // Waits for all six loaders. Only a cancellation exception is
                            // swallowed below, so any other failure here leaves this handler
                            // uncaught.
                            await Task.WhenAll(tasks);
                        // Export is initialised only after every loader has finished.
                        this._exportService.Init();
                        // The socket connection runs on the thread pool and is not awaited, so the
                        // handler returns without waiting for the connection or seeing its result.
                        _ = Task.Run(this._notificationService.Connect);

                        return;
                    }

                    // On the first value with nobody logged in, the flag is still false, so
                    // nothing is cleared.
                    if (this._isLoggedIn)
                    {
                        this._resourceService.CleanResources();
                        this._eventAlarmService.ClearResources();
                        this._searchProvider.ClearResources();
                        this._genericService.ClearResources();
                        this._licenseService.ClearResources();
                        this._plcService.ClearResources();
                        this._alarmService.ClearResources();
                        this._configService.ClearResources();
                        this._resourceNotificationService.ClearResources();
                        this._vmdcService.ClearResources();
                        // Disposing the network beater disposes every polling payload and empties
                        // its map, so later Subscribe calls build new payloads.
                        this._resourceVmFactory.Dispose();
                        this._networkBeater.Dispose();

                        // The player is told of the logoff only after every cache has been
                        // cleared.
                        this._playerService.NotifyLogoff();
                    }

                    this._isLoggedIn = false;
                }
                catch (Exception e) when (e is TaskCanceledException || e is OperationCanceledException)
                {
                    // Ignore
                }
            });
        }

        /// <summary>
        /// These steps run whatever the login state is, right after the features subscription is
        /// set up.
        /// </summary>
        private void LoadGenericData()
        {
            this._logArchiver.Run();
            this._playerService.Init();
            this._appSettingsProvider.LoadSettings();
        }
    }
}
