/*
 * Configures the Prism application on a Unity container. It registers services, builds a module
 * catalog from the executable's folder, adds a TabControl region adapter and sets explicit
 * view-to-view-model links. Once the shell exists, it attaches views to regions and starts
 * services. Prism's Run calls these overrides in a fixed order: the view-model locator and module
 * catalog are set up before RegisterTypes. The region adapters and the shell come after all
 * registrations. OnInitialized runs last, so every resolve in these methods finds the types
 * registered here.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Navigation.Regions;
using Prism.Unity;
using Dravavik.Bootstrapper.Contracts;
using Dravavik.Bootstrapper.Helpers;
using Dravavik.Bootstrapper.Services;
using Dravavik.Bootstrapper.ViewModels;
using Dravavik.Bootstrapper.ViewModels.UserSettings;
using Dravavik.Bootstrapper.Views;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Contracts.PLC;
using Dravavik.Common.Models.PLC.Commands;
using Dravavik.Common.Services;
using Dravavik.Common.Services.PLC;
using Dravavik.Common.Services.PLC.Devices;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.Helpers.ResourceVmVisitor;
using Dravavik.Common.UI.Services;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper
{
    /// <summary>
    /// Modules from the catalog are initialized after RegisterTypes, so they can resolve the
    /// services registered below.
    /// </summary>
    internal class Bootstrapper : PrismBootstrapper
    {
        protected override DependencyObject CreateShell()
        {
            // IShellView is a singleton, so this is the same window any service gets when it
            // resolves IShellView. The as cast yields null if that instance is not a
            // DependencyObject.
            return Container.Resolve<IShellView>() as DependencyObject;
        }

        /// <summary>
        /// Register gives a new instance on every resolve, while RegisterSingleton keeps one
        /// instance per container, created on first resolve. Classes registered by their own type,
        /// such as MasterService, LoginVm or DownloadResourceVm, give that one shared instance when
        /// the class is resolved.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Services
            containerRegistry
                .Register<IViewContainer, DetachedView>()
                .Register<IViewService, ViewService>()
                .Register<IFloatingViewService, FloatingViewService>()
                .Register<IWebSocketClient, WebSocketClient>()
                .Register<IWebSocketAdapter, WebSocketAdapter>()
                .Register<IAVStrategyVisitor, AVStrategyVisitor>("AvStrategyVisitor")
                .Register<IAVStrategyVisitor, RemovedCameraStrategyVisitor>("RemovedCameraStrategyVisitor")
                .Register<ITimelineThumbnailService, TimeLineThumbnailService>()
                .Register<IExportService, ExportService>()
                .Register<IMergeDictionaryRegistry, MergeDictionaryRegistry>()
                .RegisterSingleton<IShellView, ShellWindow>()
                .RegisterSingleton<IWebApiClient, WebApiClient>()
                .RegisterSingleton<IAppConfigService, AppConfigService>()
                .RegisterSingleton<IViewManager, ViewManager>()
                .RegisterSingleton<IAuthService, AuthService>()
                .RegisterSingleton<ILicenseService, LicenseService>()
                .RegisterSingleton<IAuthZService, AuthZService>()
                .RegisterSingleton<ITokenProvider, TokenProvider>()
                .RegisterSingleton<INotificationService, NotificationService>()
                .RegisterSingleton<ILoggerFactory, LoggerFactory>()
                .RegisterSingleton<ILogArchiver, LogArchiver>()
                .RegisterSingleton<IDialogService, DialogService>()
                .RegisterSingleton<IAlarmService, AlarmService>()
                .RegisterSingleton<IFileService, FileService>()
                .RegisterSingleton<IVaxService, VaxService>()
                .RegisterSingleton<ISearchProvider, SearchProvider>()
                .RegisterSingleton<IAppSettingsProvider, AppSettingsProvider>()
                .RegisterSingleton<IResourceService, ResourceService>()
                .RegisterSingleton<IStateService, StateService>()
                .RegisterSingleton<IErrorReporter, ErrorReporter>()
                .RegisterSingleton<ICtfmonCleaner, CtfmonCleaner>()
                .RegisterSingleton<MasterService>()
                // ISettingsVm
                .RegisterSingleton<SettingsVmBase, AlarmSettingsVm>("AlarmSettingsVm")
                .RegisterSingleton<SettingsVmBase, AutoLoginSettingsVm>("AutoLoginSettingsVm")
                .RegisterSingleton<SettingsVmBase, AppServerSettings>("AppServerSettings")
                .RegisterSingleton<SettingsVmBase, DashboardNotifSettingsVm>("DashboardNotifSettingsVm")
                .RegisterSingleton<SettingsVmBase, DateTimeSettingsVm>("DateTimeSettingsVm")
                .RegisterSingleton<SettingsVmBase, KeypadPLCSettingsVm>("KeypadPLCSettingsVm")
                .RegisterSingleton<SettingsVmBase, LanguageSettingsVm>("LanguageSettingsVm")
                .RegisterSingleton<SettingsVmBase, MonitorsSettingsVm>("MonitorsSettingsVm")
                .RegisterSingleton<SettingsVmBase, NetworkSettingsVm>("NetworkSettingsVm")
                .RegisterSingleton<SettingsVmBase, SnapshotSettingsVm>("SnapshotSettingsVm")
                .RegisterSingleton<SettingsVmBase, UserPasswordSettingsVm>("UserPasswordSettingsVm")
                .RegisterSingleton<SettingsVmBase, VisualSettingsVm>("VisualSettingsVm")
                // ViewModels
                .RegisterSingleton<AboutUSVm>()
                .RegisterSingleton<UserSettingsVm>()
                .RegisterSingleton<LoginVm>()
                .RegisterSingleton<ILocaleService, LocaleService>()
                .RegisterSingleton<IUserSettingsService, UserSettingsService>()
                .RegisterSingleton<ICacheService, CacheService>()
                .RegisterSingleton<IEventAlarmService, EventAlarmService>()
                .RegisterSingleton<IGenericService, GenericService>()
                .RegisterSingleton<INavigationService, NavigationService>()
                .RegisterSingleton<IThemeManager, ThemeManager>()
                .RegisterSingleton<IAuditLogger, AuditLogger>(LoggerCategory.ShellLogger)
                .RegisterSingleton<IPlayerService, PlayerService>()
                .RegisterSingleton<IExportApiService, ExportApiService>()
                .RegisterSingleton<DownloadResourceVm>()
                .RegisterSingleton<IPLCCommandSource, PLCCommandSource>()
                .RegisterSingleton<IMessageTranslator<BaseCommand>, StartStopCameraTranslator>("StartStopCameraTranslator")
                .RegisterSingleton<IMessageTranslator<BaseCommand>, SelectLayoutTranslator>("SelectLayoutCommand")
                .RegisterSingleton<IMessageTranslator<BaseCommand>, StopMonitorTranslator>("StopMonitorCommand")
                .RegisterSingleton<IMessageTranslator<BaseCommand>, ClearMonitorTranslator>("ClearMonitorCommand")
                .RegisterSingleton<IMessageTranslator<BaseCommand>, MovePTZTranslator>("MovePTZCommand")
                .RegisterSingleton<IMessageTranslator<BaseCommand>, ChangeSpeedTranslator>("ChangeSpeedCommand")
                .RegisterSingleton<IMessageTranslator<BaseCommand>, PausePlayTranslator>("PausePlayCommand")
                .RegisterSingleton<IMessageTranslator<BaseCommand>, QuickPlaybackTranslator>("QuickPlaybackCommand")
                .RegisterSingleton<IMessageTranslator<BaseCommand>, PlaySingleFrameTranslator>("PlaySingleFrameCommand")
                .RegisterSingleton<IMessageTranslator<BaseCommand>, SelectLayoutItemTranslator>("SelectLayoutItemCommand")
                .RegisterSingleton<IMessageTranslator<BaseCommand>, FullScreenTranslator>("FullScreenCommand")
                .RegisterSingleton<IMessageTranslator<BaseCommand>, GoToPresetTranslator>("GotoPresetCommand")
                .RegisterSingleton<IMessageTranslator<BaseCommand>, StopPTZTranslator>("StopPTZCommand")
                .RegisterSingleton<IPLCDevice, PLCKeyboard>()
                .RegisterSingleton<IChimeService, ChimeService>()
                .RegisterSingleton<IPLCService, PLCService>()
                .RegisterSingleton<IResourceNotificationService, ResourceNotificationService>()
                .RegisterSingleton<IServerStatusNotifier, ServerStatusNotification>()
                .RegisterSingleton<IConfigService, ConfigService>()
                .RegisterSingleton<IVmdcService, VmdcService>()
                .RegisterSingleton<IInternetValidator, InternetValidator>()
                .RegisterSingleton<ISnapshotService, SnapshotService>()
                .RegisterSingleton<ISystemInfra, SystemInfra>()
                .RegisterSingleton<INetworkBeater, NetworkBeater>()
                .RegisterSingleton<IAppVersionHandler, AppVersionHandler>()
                .RegisterSingleton<IResourceVmFactory, ResourceVmFactory>()
                .RegisterSingleton<INvrService, NvrService>()
                .RegisterSingleton<IExternalEventService, ExternalEventService>()
                .RegisterSingleton<IRecordingFailoverService, RecordingFailoverService>()
                .RegisterSingleton<ICommonEventService, CommonEventService>()
                .RegisterSingleton<ITimeService, TimeService>();
        }


        protected override IModuleCatalog CreateModuleCatalog()
        {
            // Only assemblies deployed beside the bootstrapper's own assembly are scanned for
            // modules.
            return new DirectoryModuleCatalog { ModulePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) };
        }

        protected override void ConfigureRegionAdapterMappings(RegionAdapterMappings regionAdapterMappings)
        {
            base.ConfigureRegionAdapterMappings(regionAdapterMappings);
            // The base call registers the default adapters first. Mapping lookup walks a control's
            // base types, so without this line a TabControl region would use the Selector adapter.
            // Registering a type that already has a mapping throws. TabControlRegionAdapter is
            // built by the container with its dependencies injected.
            regionAdapterMappings.RegisterMapping(typeof(System.Windows.Controls.TabControl), Container.Resolve<TabControlRegionAdapter>());
        }

        protected override void ConfigureViewModelLocator()
        {
            // The base call points the locator's factory at the container, so the view models
            // linked below are built by Unity. LoginVm is a registered singleton, so every
            // LoginView shares one instance. DetachedVm and ShellVm have no registration here, so
            // Unity creates a new one per view.
            base.ConfigureViewModelLocator();
            RegisterViewModels();
        }

        private void RegisterViewModels()
        {
            // Keys are the views' full type names from Type.ToString(), and these entries take
            // precedence over the naming convention for these three views.
            ViewModelLocationProvider.Register(typeof(LoginView).ToString(), typeof(LoginVm));
            ViewModelLocationProvider.Register(typeof(DetachedView).ToString(), typeof(DetachedVm));
            ViewModelLocationProvider.Register(typeof(ShellWindow).ToString(), typeof(ShellVm));
        }

        protected override void OnInitialized()
        {
            // The base call shows the shell when it is a Window. Modules have already been
            // initialized by this point.
            base.OnInitialized();

            // Each view is created and placed when a region of that name exists or is added later,
            // so the regions need not exist yet.
            Container.Resolve<IRegionManager>()
                .RegisterViewWithRegion<LoginView>(RegionNames.LoginView)
                .RegisterViewWithRegion<ShellModuleView>(RegionNames.ModuleView);

            // Resolving the concrete MasterService returns the singleton registered above.
            // LoadServices runs before the cleaner's Start and ResourceHelper.Init.
            Container.Resolve<MasterService>().LoadServices();
            // The app settings are loaded now; the cleaner runs only where they ask for it.
            Container.Resolve<ICtfmonCleaner>().Start();

            // Runs last, after services are loaded and the cleaner has started.
            ResourceHelper.Init();
        }
    }
}
