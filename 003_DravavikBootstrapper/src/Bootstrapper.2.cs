/*
 * Configures the Prism application on the Unity container. RegisterTypes fills the container with
 * services, view models, settings pages and PLC command translators, and the module catalog loads
 * modules found next to the executable. TabControl regions get the custom detachable-tab adapter,
 * and three views get explicit view-model mappings. Prism's Run calls these overrides in its own
 * fixed order, registering types before it resolves the shell through CreateShell. OnInitialized
 * runs after that: it wires the login and module views to their regions and then loads the
 * services through MasterService.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Unity;
using System.IO;
using System.Reflection;
using System.Windows;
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
    class Bootstrapper : PrismBootstrapper
    {
        protected override DependencyObject CreateShell()
        {
            // The shell is the ShellWindow singleton registered below; if the resolved object is
            // not a DependencyObject, the as-cast returns null and no shell is handed to Prism.
            return Container.Resolve<IShellView>() as DependencyObject;
            
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Register gives a new instance on each resolve, and RegisterSingleton gives one
            // instance shared for the container's lifetime. Entries that repeat an interface are
            // told apart by name and must be resolved with that name: the two IAVStrategyVisitor
            // strategies, the SettingsVmBase pages and the IMessageTranslator<BaseCommand> set.
            // Most translators are keyed by the command type name, so SelectLayoutTranslator sits
            // under "SelectLayoutCommand". StartStopCameraTranslator is keyed by its own class
            // name, so a lookup must use that key. IAuditLogger is registered under the name
            // LoggerCategory.ShellLogger.
            containerRegistry.Register<IViewContainer, DetachedView>()
                .Register<IViewService, ViewService>()
                .Register<IFloatingViewService, FloatingViewService>()
                .Register<IWebSocketClient, WebSocketClient>()
                .Register<IAVStrategyVisitor, AVStrategyVisitor>(nameof(AVStrategyVisitor))
                .Register<IAVStrategyVisitor, RemovedCameraStrategyVisitor>(nameof(RemovedCameraStrategyVisitor))
                .RegisterSingleton<IShellView, ShellWindow>()
                .Register<IExportService, ExportService>()
                .RegisterSingleton<IWebApiClient, WebApiClient>()
                .RegisterSingleton<IAppConfigService, AppConfigService>()
                .RegisterSingleton<IViewManager, ViewManager>()
                .RegisterSingleton<IAuthService, AuthService>()
                .RegisterSingleton<ILicenseService,LicenseService>()
                .RegisterSingleton<IAuthZService, AuthZService>()
                .RegisterSingleton<ITokenProvider, TokenProvider>()
                .RegisterSingleton<INotificationService, NotificationService>()
                .RegisterSingleton<ILoggerFactory, LoggerFactory>()
                .RegisterSingleton<IDialogService, DialogService>()
                .RegisterSingleton<IAlarmService, AlarmService>()
                .RegisterSingleton<IFileService, FileService>()
                .RegisterSingleton<IVaxService, VaxService>()
                .RegisterSingleton<ISearchProvider, SearchProvider>()
                .RegisterSingleton<IAppSettingsProvider, AppSettingsProvider>()
                .RegisterSingleton<IResourceService, ResourceService>()
                .RegisterSingleton<IStateService, StateService>()
                .RegisterSingleton<MasterService>()
                .RegisterSingleton<SettingsVmBase, AlarmSettingsVm>(nameof(AlarmSettingsVm))
                .RegisterSingleton<SettingsVmBase, AutoLoginSettingsVm>(nameof(AutoLoginSettingsVm))
                .RegisterSingleton<SettingsVmBase, DashboardNotifSettingsVm>(nameof(DashboardNotifSettingsVm))
                .RegisterSingleton<SettingsVmBase, DateTimeSettingsVm>(nameof(DateTimeSettingsVm))
                .RegisterSingleton<SettingsVmBase, KeypadPLCSettingsVm>(nameof(KeypadPLCSettingsVm))
                .RegisterSingleton<SettingsVmBase, LanguageSettingsVm>(nameof(LanguageSettingsVm))
                .RegisterSingleton<SettingsVmBase, MonitorsSettingsVm>(nameof(MonitorsSettingsVm))
                .RegisterSingleton<SettingsVmBase, NetworkSettingsVm>(nameof(NetworkSettingsVm))
                .RegisterSingleton<SettingsVmBase, SnapshotSettingsVm>(nameof(SnapshotSettingsVm))
                .RegisterSingleton<SettingsVmBase, UserPasswordSettingsVm>(nameof(UserPasswordSettingsVm))
                .RegisterSingleton<SettingsVmBase, VisualSettingsVm>(nameof(VisualSettingsVm))
                .RegisterSingleton<AboutUSVm>()
                .RegisterSingleton<UserSettingsVm>()
                .RegisterSingleton<LoginVm>()
                .Register<IMergeDictionaryRegistry, MergeDictionaryRegistry>()
                .RegisterSingleton<ILocaleService,LocaleService>()
                .RegisterSingleton<IUserSettingsService,UserSettingsService>()
                .RegisterSingleton<ICacheService, CacheService>()
                .RegisterSingleton<IEventAlarmService,EventAlarmService>()
                .RegisterSingleton<IGenericService,GenericService>()
                .RegisterSingleton<INavigationService,NavigationService>()
                .RegisterSingleton<IThemeManager,ThemeManager>()
                .RegisterSingleton<IAuditLogger, AuditLogger>(LoggerCategory.ShellLogger)
                .RegisterSingleton<IPlayerService, PlayerService>()
                .RegisterSingleton<IExportApiService,ExportApiService>()
                .RegisterSingleton<DownloadResourceVm>()
                .RegisterSingleton<IPLCCommandSource, PLCCommandSource>()
                .RegisterSingleton<IMessageTranslator<BaseCommand>, StartStopCameraTranslator>(nameof(StartStopCameraTranslator))
                .RegisterSingleton<IMessageTranslator<BaseCommand>, SelectLayoutTranslator>(nameof(SelectLayoutCommand))
                .RegisterSingleton<IMessageTranslator<BaseCommand>, StopMonitorTranslator>(nameof(StopMonitorCommand))
                .RegisterSingleton<IMessageTranslator<BaseCommand>, ClearMonitorTranslator>(nameof(ClearMonitorCommand))
                .RegisterSingleton<IMessageTranslator<BaseCommand>, MovePTZTranslator>(nameof(MovePTZCommand))
                .RegisterSingleton<IMessageTranslator<BaseCommand>, ChangeSpeedTranslator>(nameof(ChangeSpeedCommand))
                .RegisterSingleton<IMessageTranslator<BaseCommand>, PausePlayTranslator>(nameof(PausePlayCommand))
                .RegisterSingleton<IMessageTranslator<BaseCommand>, QuickPlaybackTranslator>(nameof(QuickPlaybackCommand))
                .RegisterSingleton<IMessageTranslator<BaseCommand>, PlaySingleFrameTranslator>(nameof(PlaySingleFrameCommand))
                .RegisterSingleton<IMessageTranslator<BaseCommand>, SelectLayoutItemTranslator>(nameof(SelectLayoutItemCommand))
                .RegisterSingleton<IMessageTranslator<BaseCommand>, FullScreenTranslator>(nameof(FullScreenCommand))
                .RegisterSingleton<IMessageTranslator<BaseCommand>, GoToPresetTranslator>(nameof(GotoPresetCommand))
                .RegisterSingleton<IMessageTranslator<BaseCommand>, StopPTZTranslator>(nameof(StopPTZCommand))
                .RegisterSingleton<IPLCDevice, PLCKeyboard>()
                .RegisterSingleton<IChimeService, ChimeService>()
                .RegisterSingleton<IPLCService, PLCService>()
                .RegisterSingleton<IResourceNotificationService,ResourceNotificationService>()
                .RegisterSingleton<IServerStatusNotifier, ServerStatusNotification>()
                .RegisterSingleton<IConfigService,ConfigService>()
                .RegisterSingleton<IVmdcService,VmdcService>()
                .RegisterSingleton<IInternetValidator,InternetValidator>()
                .RegisterSingleton<ISnapshotService,SnapshotService>()
                .RegisterSingleton<ISystemInfra,SystemInfra>()
                .RegisterSingleton<INetworkBeater,NetworkBeater>()
                .RegisterSingleton<IAppVersionHandler,AppVersionHandler>()
                .RegisterSingleton<IResourceVmFactory, ResourceVmFactory>()
                .RegisterSingleton<INvrService,NvrService>()
                .RegisterSingleton<IExternalEventService, ExternalEventService>()
                .Register<ITimelineThumbnailService, TimeLineThumbnailService>();
        }


        protected override IModuleCatalog CreateModuleCatalog()
        {
            // DirectoryModuleCatalog scans the assemblies in the folder holding the executing
            // assembly for module types, so a module is added by placing its DLL beside the
            // bootstrapper.
            return new DirectoryModuleCatalog
            {
                ModulePath =
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
            };
        }


        protected override void ConfigureRegionAdapterMappings(RegionAdapterMappings regionAdapterMappings)
        {
            // The base call keeps Prism's default adapters. Prism looks up an adapter by the
            // control's own type before its base types, so the TabControl mapping added here wins
            // over the Selector one for TabControl regions.
            base.ConfigureRegionAdapterMappings(regionAdapterMappings);

            // The adapter is resolved once here, so every TabControl region shares one
            // TabControlRegionAdapter instance and its per-control state.
            regionAdapterMappings.RegisterMapping(
                 typeof(System.Windows.Controls.TabControl),
                 Container.Resolve<TabControlRegionAdapter>());
        }

        protected override void ConfigureViewModelLocator()
        {
            // Base call first: it sets up view-model resolution through the container. The
            // explicit mappings registered after it take precedence over the naming convention for
            // these three views.
            base.ConfigureViewModelLocator();
            RegisterViewModels();
        }




        protected override void OnInitialized()
        {
            // The base call shows the shell when it is a Window. The two views are then registered
            // for discovery, so each is created and added when a region of that name appears.
            // Services load only after that registration, and ResourceHelper is initialised last.
            base.OnInitialized();
            //Register the views with their regions.
            this.Container.Resolve<IRegionManager>()
                .RegisterViewWithRegion<LoginView>(RegionNames.LoginView)
                .RegisterViewWithRegion<ShellModuleView>(RegionNames.ModuleView);
            // MasterService is the singleton registered above, so LoadServices acts on the same
            // instance that other consumers receive.
            Container.Resolve<MasterService>().LoadServices();

            ResourceHelper.Init();
        }

        void RegisterViewModels()
        {
            // LoginVm is a container singleton, so LoginView always gets the same view-model
            // instance. DetachedVm and ShellVm are not registered in RegisterTypes and are built
            // by the container as unregistered concrete types.
            ViewModelLocationProvider.Register<LoginView, LoginVm>();
            ViewModelLocationProvider.Register<DetachedView, DetachedVm>();
            ViewModelLocationProvider.Register<ShellWindow, ShellVm>();
        }
    }
}
