/*
 * Sets up the Prism/Unity application in stages. RegisterTypes binds each service contract to its
 * Mini implementation in the container, and CreateShell builds the main window from that
 * container. ConfigureViewModelLocator pairs the shell and the mini view with their view models.
 * OnInitialized runs once the shell exists and keeps a set order: settings load, the player
 * service initialises, and only then is MiniView placed into the main region. Two distinct
 * IAppSettingsProvider contracts, one from Common and one from this app, are registered side by
 * side and loaded at different points.
 */
using System.Windows;
using Prism.Ioc;
using Prism.Unity;
using Dravavik.Common.Services;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.Contracts;
using Dravavik.Mini.Services;
using Dravavik.Mini.ViewModels;
using Dravavik.Common.UI.Helpers.ResourceVmVisitor;
using Prism.Regions;
using Dravavik.Monitoring.Contracts;
using Dravavik.Monitoring.DravavikMini;
using Dravavik.Monitoring.DravavikMini.ViewModels;
using Prism.Mvvm;
using Dravavik.Mini.Helpers;

namespace Dravavik.Mini
{
    class Bootstrapper : PrismBootstrapper
    {
        /// <summary>
        /// Prism calls this before the shell is created, so every type that ShellView, ShellVm and
        /// their dependencies request must be registered here.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // RegisterSingleton gives one shared instance per registration for the container's
            // lifetime, while plain Register yields a new instance on each resolve (web socket
            // client, merge dictionary registry, floating view service, timeline thumbnail
            // service); the two IAVStrategyVisitor entries share one implementation but are named,
            // one with a fixed key and one with the RemovedCameraStrategyVisitor type name, so
            // callers pick them by name.
            containerRegistry
                .RegisterSingleton<ILoggerFactory, LoggerFactory>()
                .RegisterSingleton<ILocaleService, LocaleService>()
                .RegisterSingleton<ICacheService, CacheService>()
                .RegisterSingleton<IAuthService, MiniAuthService>()
                .RegisterSingleton<IWebApiClient, WebApiClient>()
                .RegisterSingleton<ITokenProvider, TokenProvider>()
                .RegisterSingleton<IAppConfigService, AppConfigService>()
                .RegisterSingleton<ILicenseService, MiniLicenseService>()
                .RegisterSingleton<IDialogService, DialogService>()
                .Register<IWebSocketClient, WebSocketClient>()
                .RegisterSingleton<IAppVersionHandler, MiniAppVersionHandler>()
                .RegisterSingleton<IGenericService, MiniGenericService>()
                .RegisterSingleton<IAuthZService, MiniAuthZService>()
                .RegisterSingleton<IUserSettingsService, MiniUserSettingsService>()
                .RegisterSingleton<Common.Contracts.IAppSettingsProvider, AppSettingsProvider>()
                .RegisterSingleton<Services.IAppSettingsProvider, MiniAppSettingsProvider>()
                .RegisterSingleton<INotificationService, MiniNotificationService>()
                .RegisterSingleton<IVmdcService, MiniVmdcService>()
                .RegisterSingleton<IPlayerService, PlayerService>()
                .Register<IMergeDictionaryRegistry, MergeDictionaryRegistry>()
                .RegisterSingleton<IThemeManager, ThemeManager>()
                .RegisterSingleton<IVmdcMonitoringService, MiniVmdcService>()
                .RegisterSingleton<IAuditLogger, AuditLogger>(LoggerCategory.MonitoringLogger)
                .RegisterSingleton<UserSettingVm>()
                .RegisterSingleton<AboutUSVm>()
                .RegisterSingleton<IFileService, FileService>()
                .RegisterSingleton<IConfigService, MiniConfigService>()
                .RegisterSingleton<IResourceNotificationService, MiniResourceNotification>()
                .RegisterSingleton<IAVStrategyVisitor, MiniVideoStrategyVisitor>("AvStrategyVisitor")
                .RegisterSingleton<IAVStrategyVisitor, MiniVideoStrategyVisitor>(typeof(RemovedCameraStrategyVisitor).Name)
                .RegisterSingleton<IResourceService, MiniResourceService>()
                .RegisterSingleton<INavigationService, NavigationService>()
                .RegisterSingleton<IPlayerService, PlayerService>()
                .RegisterSingleton<ISystemInfra, SystemInfra>()
                .RegisterSingleton<IResourceVmFactory, ResourceVmFactory>()
                .Register<IFloatingViewService, FloatingViewService>()
                .RegisterSingleton<IInternetValidator, InternetValidator>()
                .Register<ITimelineThumbnailService, TimeLineThumbnailService>();
        }

        protected override DependencyObject CreateShell()
        {
            // Resolving through the container lets Unity supply the ILoggerFactory argument of the
            // ShellView constructor.
            return Container.Resolve<ShellView>();
        }

        protected override void ConfigureViewModelLocator()
        {
            base.ConfigureViewModelLocator();
            // The base call keeps Prism's default view-to-view-model resolution, and these
            // explicit entries pair ShellView with ShellVm and MiniView with MiniVm directly.
            ViewModelLocationProvider.Register<ShellView, ShellVm>();
            ViewModelLocationProvider.Register<MiniView, MiniVm>();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // This loads the Common settings provider; the Mini provider is loaded separately by
            // ShellVm's constructor.
            ContainerLocator.Container.Resolve<Common.Contracts.IAppSettingsProvider>().LoadSettings();
            var playerService = ContainerLocator.Container.Resolve<IPlayerService>();
            // Init runs once on the shared player singleton, before MiniView is registered below.
            playerService.Init();
            // RegisterViewWithRegion uses view discovery, so MiniView is created and shown when
            // the MainView region is available.
            Container.Resolve<IRegionManager>().RegisterViewWithRegion<MiniView>(Helpers.RegionNames.MainView);

        }
    }
}
