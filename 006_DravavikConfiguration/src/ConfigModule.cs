/*
 * Plugs the configuration feature into a Prism application. Prism calls RegisterTypes first, which
 * fills the container with services, view models and strategy visitors. OnInitialized then binds
 * ConfigView to ConfigVm, places views into the main and configuration regions, and merges this
 * assembly's resource dictionary into the application resources. Many view models are registered
 * against a shared base type under their own class name, so callers pick one by string key rather
 * than by type. Services are singletons shared by every consumer. View models use plain Register,
 * so each resolve produces a new instance.
 */
using System.Reflection;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Navigation.Regions;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Helper;
using Dravavik.Configuration.Services;
using Dravavik.Configuration.Services.Advanced;
using Dravavik.Configuration.Services.Maintenance;
using Dravavik.Configuration.Services.NetworkDevices;
using Dravavik.Configuration.Services.PartnerResources;
using Dravavik.Configuration.Services.Resources;
using Dravavik.Configuration.Services.SystemSettings;
using Dravavik.Configuration.Services.UserManagement;
using Dravavik.Configuration.ViewModels;
using Dravavik.Configuration.ViewModels.Advanced.Alarms;
using Dravavik.Configuration.ViewModels.Advanced.ExternalEvents;
using Dravavik.Configuration.ViewModels.Advanced.GroupsHierarchy;
using Dravavik.Configuration.ViewModels.Advanced.Rules;
using Dravavik.Configuration.ViewModels.Maintenance.Backup;
using Dravavik.Configuration.ViewModels.Maintenance.LogCollection;
using Dravavik.Configuration.ViewModels.Maintenance.Restore;
using Dravavik.Configuration.ViewModels.Maintenance.SoftwareUpdate;
using Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;
using Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices.AdvancedSettings;
using Dravavik.Configuration.ViewModels.NetworkDevices.IntegrationPartners;
using Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs;
using Dravavik.Configuration.ViewModels.NetworkDevices.RecordingFailover;
using Dravavik.Configuration.ViewModels.NetworkDevices.StartQuickConfiguration;
using Dravavik.Configuration.ViewModels.NetworkDevices.ValnebexNetGateway;
using Dravavik.Configuration.ViewModels.PartnerResources;
using Dravavik.Configuration.ViewModels.PartnerResources.FacialRecognition;
using Dravavik.Configuration.ViewModels.PartnerResources.LPRSensor;
using Dravavik.Configuration.ViewModels.PartnerResources.VaxResources;
using Dravavik.Configuration.ViewModels.Resources;
using Dravavik.Configuration.ViewModels.Resources.AudioChannels;
using Dravavik.Configuration.ViewModels.Resources.DigitalInput;
using Dravavik.Configuration.ViewModels.Resources.EventsFramework;
using Dravavik.Configuration.ViewModels.Resources.Maps;
using Dravavik.Configuration.ViewModels.Resources.Monitors;
using Dravavik.Configuration.ViewModels.Resources.NumericId;
using Dravavik.Configuration.ViewModels.Resources.Procedures;
using Dravavik.Configuration.ViewModels.Resources.RelayOutput;
using Dravavik.Configuration.ViewModels.Resources.Schedules;
using Dravavik.Configuration.ViewModels.Resources.Tours;
using Dravavik.Configuration.ViewModels.Resources.VideoChannels;
using Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting.PictureSetting;
using Dravavik.Configuration.ViewModels.Resources.WebPages;
using Dravavik.Configuration.ViewModels.Resources.Views;
using Dravavik.Configuration.ViewModels.SystemSettings.AccessList;
using Dravavik.Configuration.ViewModels.SystemSettings.AppServerRedundency;
using Dravavik.Configuration.ViewModels.SystemSettings.AutoArchive;
using Dravavik.Configuration.ViewModels.SystemSettings.EventsDatabaseSettings;
using Dravavik.Configuration.ViewModels.SystemSettings.InternetGateway;
using Dravavik.Configuration.ViewModels.SystemSettings.Licensing;
using Dravavik.Configuration.ViewModels.SystemSettings.Networking;
using Dravavik.Configuration.ViewModels.UserManagement.Authentication;
using Dravavik.Configuration.ViewModels.UserManagement.AuthorizationRules;
using Dravavik.Configuration.ViewModels.UserManagement.UserManager;
using Dravavik.Configuration.Views;
using AudioChannelSetting = Dravavik.Configuration.ViewModels.Resources.AudioChannels.AudioChannelSetting;
using VideoChannelSetting = Dravavik.Configuration.ViewModels.Resources.VideoChannels.VideoChannelSetting;

namespace Dravavik.Configuration
{
    /// <summary>
    /// The module's catalog name comes from nameof, so it is the string "ConfigModule". Renaming
    /// the class silently changes that name. Any catalog entry or module dependency that uses the
    /// old string would then stop matching.
    /// </summary>
    [Module(ModuleName = nameof(ConfigModule))]
    public class ConfigModule(IMergeDictionaryRegistry merger) : IModule
    {
        /// <summary>
        /// The container supplies the registry through the primary constructor. It is kept in a
        /// field because it is used only later, in OnInitialized, once registration has finished.
        /// </summary>
        private readonly IMergeDictionaryRegistry _merger = merger;

        /// <summary>
        /// Runs after RegisterTypes. At this point the region manager and every view and view model
        /// registered below can be resolved.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // The view-to-view-model mapping is set before any view is put into a region. When a
            // region later builds ConfigView and the locator runs, it then finds ConfigVm
            // directly.
            RegisterViewModels();

            // The first call registers by key rather than by type. Modules.ConfigModule is the key
            // under which ConfigView is registered in RegisterTypes, so both places must use the
            // same value. The region manager then resolves that view for the main region. The
            // second call adds ConfigView to the configuration region by type. The null-forgiving
            // operator only lets the returned manager be chained; it performs no check.
            containerProvider.Resolve<IRegionManager>()
                .RegisterViewWithRegion(RegionNames.MainView, Modules.ConfigModule)!
                .RegisterViewWithRegion<ConfigView>(RegionNames.ConfigurationView);

            _merger.AddDictionaryResource(new Uri($"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Resources/IndexResources.xaml"));
        }

        /// <summary>
        /// Only records registrations; nothing is resolved here. Because the order of calls does
        /// not create instances, items may appear in any order. A later registration of the same
        /// service type and key replaces an earlier one in most Prism containers.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The audit logger and view manager are keyed singletons: one under the logger
            // category value, the other under the string "ConfigurationViewManager". Other modules
            // can therefore register their own IAuditLogger or IViewManager without clashing.
            // Consumers here must ask for these keys explicitly to get the configuration variants.
            // IConfigApiService is the unkeyed default.
            containerRegistry
                .RegisterSingleton<IAuditLogger, ConfigurationAuditLogger>(LoggerCategory.ConfigLogger)
                .RegisterSingleton<IViewManager, ConfigurationViewManager>(nameof(ConfigurationViewManager))
                .RegisterSingleton<IConfigApiService, ConfigApiService>();

            #region Helpers

            // Two implementations of one interface are told apart only by their class-name keys.
            // Code that needs the video path resolves "NvrVideoStrategyVisitor", and the audio
            // path resolves "NvrAudioStrategyVisitor". Since Register is transient, each resolve
            // returns a new visitor.
            containerRegistry
                .Register<IConfigAvStrategyVisitor, NvrVideoStrategyVisitor>(nameof(NvrVideoStrategyVisitor)) //register for video
                .Register<IConfigAvStrategyVisitor, NvrAudioStrategyVisitor>(nameof(NvrAudioStrategyVisitor)); //register for audio

            #endregion

            #region Configuration ViewModels

            // ConfigView is keyed by Modules.ConfigModule to match the region registration in
            // OnInitialized. The setting view models are keyed by nameof, which yields only the
            // short class name. As a result, "ChannelPropVm", "StreamSettingVm" and
            // "RecordingSettingVm" each appear under both the video and audio SettingBaseVm types.
            // They stay distinct only because the key is paired with the base type, so resolving
            // must name the right base type as well as the key. The three ResourceTreeVm classes
            // in different namespaces are registered as concrete types and need their full names
            // to be told apart. The ConfigSectionBaseVm entries form a lookup table: a section is
            // created by passing its class name as the key. Renaming a section class therefore
            // changes its key, and any caller holding the old string gets no match.
            containerRegistry
                .Register<ConfigView>(Modules.ConfigModule)
                .Register<ConfigHomeVm>()
                .Register<ConfigDetailsVm>()
                .Register<ConfigOptionTreeVm>()
                .Register<ScheduleManager>()
                .Register<SettingBaseVm, CredentialsVm>(nameof(CredentialsVm))
                .Register<SettingBaseVm, NetworkVm>(nameof(NetworkVm))
                .Register<SettingBaseVm, OnvifProfileVm>(nameof(OnvifProfileVm))
                .Register<SettingBaseVm, EventSubscriptionVm>(nameof(EventSubscriptionVm))
                .Register<SettingBaseVm, SyncDeviceVm>(nameof(SyncDeviceVm))
                .Register<VideoChannelSetting.SettingBaseVm, VideoChannelSetting.ChannelPropVm>(nameof(VideoChannelSetting.ChannelPropVm))
                .Register<VideoChannelSetting.SettingBaseVm, VideoChannelSetting.StreamSettingVm>(nameof(VideoChannelSetting.StreamSettingVm))
                .Register<VideoChannelSetting.SettingBaseVm, VideoChannelSetting.RecordingSettingVm>(nameof(VideoChannelSetting.RecordingSettingVm))
                .Register<VideoChannelSetting.SettingBaseVm, PictureSettingVm>(nameof(PictureSettingVm))
                .Register<VideoChannelSetting.SettingBaseVm, VideoChannelSetting.MaskSettingVm>(nameof(VideoChannelSetting.MaskSettingVm))
                .Register<VideoChannelSetting.SettingBaseVm, VideoChannelSetting.PtzSettingVm>(nameof(VideoChannelSetting.PtzSettingVm))
                .Register<VideoChannelSetting.SettingBaseVm, VideoChannelSetting.Camera360SettingVm>(nameof(VideoChannelSetting.Camera360SettingVm))
                .Register<AudioChannelSetting.SettingBaseVm, AudioChannelSetting.ChannelPropVm>(nameof(AudioChannelSetting.ChannelPropVm))
                .Register<AudioChannelSetting.SettingBaseVm, AudioChannelSetting.StreamSettingVm>(nameof(AudioChannelSetting.StreamSettingVm))
                .Register<AudioChannelSetting.SettingBaseVm, AudioChannelSetting.RecordingSettingVm>(nameof(AudioChannelSetting.RecordingSettingVm))
                .Register<ViewModels.Resources.Common.ResourceTreeVm>()
                .Register<ViewModels.Advanced.GroupsHierarchy.ResourceTreeVm>()
                .RegisterSingleton<IGroupsHierarchyConfigService, GroupsHierarchyConfigService>()
                .Register<ResourceTreeGroupVm>()
                .Register<ViewContainerVm>()
                .Register<TourContainerVm>()
                .Register<PartnerResourceTreeVm>()
                .Register<ViewModels.PartnerResources.ResourceTreeVm>()
                .Register<IntPartnerResourceTreeVm>()
                .Register<ClusterDetailsVm>()
                .Register<BulkUploadVm>()
                .Register<ConfigSectionBaseVm, VideoChannelConfigVm>(nameof(VideoChannelConfigVm))
                .Register<ConfigSectionBaseVm, NvrConfigVm>(nameof(NvrConfigVm))
                .Register<ConfigSectionBaseVm, QuickConfigVm>(nameof(QuickConfigVm))
                .Register<ConfigSectionBaseVm, RecordingFailoverConfigVm>(nameof(RecordingFailoverConfigVm))
                .Register<ConfigSectionBaseVm, CamerasAndDevicesConfigVm>(nameof(CamerasAndDevicesConfigVm))
                .Register<ConfigSectionBaseVm, PartnersConfigVm>(nameof(PartnersConfigVm))
                .Register<ConfigSectionBaseVm, GatewayConfigVm>(nameof(GatewayConfigVm))
                .Register<ConfigSectionBaseVm, AudioChannelConfigVm>(nameof(AudioChannelConfigVm))
                .Register<ConfigSectionBaseVm, DigitalInputConfigVm>(nameof(DigitalInputConfigVm))
                .Register<ConfigSectionBaseVm, RelayOutputConfigVm>(nameof(RelayOutputConfigVm))
                .Register<ConfigSectionBaseVm, WebPagesConfigVm>(nameof(WebPagesConfigVm))
                .Register<ConfigSectionBaseVm, ProceduresConfigVm>(nameof(ProceduresConfigVm))
                .Register<ConfigSectionBaseVm, ViewsConfigVm>(nameof(ViewsConfigVm))
                .Register<ConfigSectionBaseVm, ToursConfigVm>(nameof(ToursConfigVm))
                .Register<ConfigSectionBaseVm, SchedulesConfigVm>(nameof(SchedulesConfigVm))
                .Register<ConfigSectionBaseVm, EFConfigVm>(nameof(EFConfigVm))
                .Register<ConfigSectionBaseVm, MapsConfigVm>(nameof(MapsConfigVm))
                .Register<ConfigSectionBaseVm, NumericIdConfigVm>(nameof(NumericIdConfigVm))
                .Register<ConfigSectionBaseVm, MonitorsConfigVm>(nameof(MonitorsConfigVm))
                .Register<ConfigSectionBaseVm, FacialRecognitionConfigVm>(nameof(FacialRecognitionConfigVm))
                .Register<ConfigSectionBaseVm, LPRSensorConfigVm>(nameof(LPRSensorConfigVm))
                .Register<ConfigSectionBaseVm, VaxResourcesConfigVm>(nameof(VaxResourcesConfigVm))
                .Register<ConfigSectionBaseVm, RulesConfigVm>(nameof(RulesConfigVm))
                .Register<ConfigSectionBaseVm, ExternalEventsConfigVm>(nameof(ExternalEventsConfigVm))
                .Register<ConfigSectionBaseVm, GroupsHierarchyConfigVm>(nameof(GroupsHierarchyConfigVm))
                .Register<ConfigSectionBaseVm, AlarmsConfigVm>(nameof(AlarmsConfigVm))
                .Register<ConfigSectionBaseVm, AuthConfigVm>(nameof(AuthConfigVm))
                .Register<ConfigSectionBaseVm, AuthRulesConfigVm>(nameof(AuthRulesConfigVm))
                .Register<ConfigSectionBaseVm, UserManagementConfigVm>(nameof(UserManagementConfigVm))
                .Register<ConfigSectionBaseVm, InternetGatewayConfigVm>(nameof(InternetGatewayConfigVm))
                .Register<ConfigSectionBaseVm, NetworkingConfigVm>(nameof(NetworkingConfigVm))
                .Register<ConfigSectionBaseVm, LicensingConfigVm>(nameof(LicensingConfigVm))
                .Register<ConfigSectionBaseVm, RedundancyConfigVm>(nameof(RedundancyConfigVm))
                .Register<ConfigSectionBaseVm, EventsDbSettingsConfigVm>(nameof(EventsDbSettingsConfigVm))
                .Register<ConfigSectionBaseVm, AccessListConfigVm>(nameof(AccessListConfigVm))
                .Register<ConfigSectionBaseVm, AutoArchiveConfigVm>(nameof(AutoArchiveConfigVm))
                .Register<ConfigSectionBaseVm, SoftwareUpdateConfigVm>(nameof(SoftwareUpdateConfigVm))
                .Register<ConfigSectionBaseVm, BackupConfigVm>(nameof(BackupConfigVm))
                .Register<ConfigSectionBaseVm, RestoreConfigVm>(nameof(RestoreConfigVm))
                .Register<ConfigSectionBaseVm, LogCollectionConfigVm>(nameof(LogCollectionConfigVm));

            #endregion

            // Every service here is a singleton: one instance is created on first resolve and then
            // shared by all view models for the container's lifetime. Any state a service holds is
            // therefore seen by every configuration section at once. The resource view-model
            // factory is the only keyed entry, so it has to be resolved as
            // "ConfigResourceVmFactory".
            containerRegistry
                .RegisterSingleton<IResourceVmFactory, ConfigResourceVmFactory>(nameof(ConfigResourceVmFactory))
                .RegisterSingleton<IPartnerResourcesService, PartnerResourcesService>()
                .RegisterSingleton<IRelayOutputService, RelayOutputService>()
                .RegisterSingleton<IDigitalInputService, DigitalInputService>()
                .RegisterSingleton<IProcedureService, ProcedureService>()
                .RegisterSingleton<IPartnerService, PartnerService>()
                .RegisterSingleton<IBackupService, BackupService>()
                .RegisterSingleton<IEventService, EventService>()
                .RegisterSingleton<IAutoArchiveService, AutoArchiveService>()
                .RegisterSingleton<IModuleService, ModuleService>()
                .RegisterSingleton<IViewConfigService, ViewConfigService>()
                .RegisterSingleton<ITourConfigService, TourConfigService>()
                .RegisterSingleton<IConfigNotificationService, ConfigNotificationService>()
                .RegisterSingleton<IVideoChannelService, VideoChannelService>()
                .RegisterSingleton<IAudioChannelService, AudioChannelService>()
                .RegisterSingleton<IScheduleService, ScheduleService>()
                .RegisterSingleton<IDeviceDiscoveryService, DeviceDiscoveryService>()
                .RegisterSingleton<IUserManagementService, UserManagementService>()
                .RegisterSingleton<IEventsDbSettingsService, EventsDbSettingsService>()
                .RegisterSingleton<IAccessControlService, AccessControlService>()
                .RegisterSingleton<IInternetGatewayService, InternetGatewayService>()
                .RegisterSingleton<IQuickConfigService, QuickConfigService>()
                .RegisterSingleton<IRulesService, RulesService>()
                .RegisterSingleton<ICameraAndDeviceService, CameraAndDeviceService>()
                .RegisterSingleton<IConfigMonitorService, ConfigMonitorService>()
                .RegisterSingleton<IWebPagesService, WebPagesService>()
                .RegisterSingleton<IMapService, MapService>()
                .RegisterSingleton<IGatewayService, GatewayService>()
                .RegisterSingleton<IUpgradeService, UpgradeService>()
                .RegisterSingleton<ILogCollectionService, LogCollectionService>()
                .RegisterSingleton<IClusterService, ClusterService>();
        }

        /// <summary>
        /// Keeps the locator mappings in one place and is called from OnInitialized before any
        /// region is filled.
        /// </summary>
        private void RegisterViewModels()
        {
            // Sets an explicit pair, so ConfigView is matched with ConfigVm without relying on
            // naming conventions. The pair must stay in step if either class is renamed or
            // replaced.
            ViewModelLocationProvider.Register<ConfigView, ConfigVm>();
        }
    }
}
