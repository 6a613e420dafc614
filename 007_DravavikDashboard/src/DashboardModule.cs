/*
 * Registers the dashboard's services, page view models and view with the container, then on
 * initialization maps the view to DashboardVm, places the view in the main region and merges the
 * module's resource dictionary. Services are singletons. Each page view model is registered
 * transiently under its own class name, so DashboardVm can resolve a fresh page by that string
 * key. The view manager and the audit logger are named registrations, and consumers must request
 * them by the same name.
 */
using System.Reflection;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Navigation.Regions;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Contracts;
using Dravavik.Dashboard.Services;
using Dravavik.Dashboard.ViewModels;
using Dravavik.Dashboard.ViewModels.ActivityMapping;
using Dravavik.Dashboard.ViewModels.ApplicationServer;
using Dravavik.Dashboard.ViewModels.Camera;
using Dravavik.Dashboard.ViewModels.CyberSecurity;
using Dravavik.Dashboard.ViewModels.Home;
using Dravavik.Dashboard.ViewModels.InternetGateway;
using Dravavik.Dashboard.ViewModels.RecordingServer;
using Dravavik.Dashboard.Views;

namespace Dravavik.Dashboard;

[Module(ModuleName = ModuleNames.DashboardModule)]
public class DashboardModule : IModule
{
    private readonly IMergeDictionaryRegistry _merger;

    public DashboardModule(IMergeDictionaryRegistry merger)
    {
        _merger = merger;
    }
    
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // BrowserVm receives the named IViewManager through its Dependency attribute, so that
        // attribute must use the same name. DashboardVm.GetContentVms matches the ContentVm names
        // literally, so renaming a page class changes the key it must be resolved by.
        containerRegistry
            .RegisterSingleton<IDashboardService, DashboardService>()
            .RegisterSingleton<IDashboardNotificationService, DashboardNotificationService>()
            .RegisterSingleton<IDashboardModuleService, DashboardModuleService>()
           
            .RegisterSingleton<IViewManager, DashboardViewManager>(Constants.DashboardConstants.DashboardViewManager)
            
            .Register<ContentVm, HomeVm>(nameof(HomeVm))
            .Register<ContentVm, NvrVm>(nameof(NvrVm))
            .Register<ContentVm, GatewayVm>(nameof(GatewayVm))
            .Register<ContentVm, SecurityVm>(nameof(SecurityVm))
            .Register<ContentVm, DeviceVm>(nameof(DeviceVm))
            .Register<ContentVm, AppServerVm>(nameof(AppServerVm))
            .Register<ContentVm, ActivityMappingVm>(nameof(ActivityMappingVm))
            .RegisterSingleton<IErrorDescriptionProvider, ErrorDescriptionProvider>()
            .RegisterSingleton<IActivityMappingService, ActivityMappingService>()
            .RegisterSingleton<ICameraStatisticsService, CameraStatisticsService>()
            .RegisterSingleton<ICameraHealthDeviceService, CameraHealthDeviceService>()
            .RegisterSingleton<ISecurityHealthDeviceService, SecurityHealthDeviceService>()
            .RegisterSingleton<ISecurityHealthUserService, SecurityHealthUserService>()
            .RegisterSingleton<IInternetGatewayHealthService, InternetGatewayHealthService>()
            .RegisterSingleton<IAuditLogger, DashboardAuditLogger>(LoggerCategory.DashboardLogger)
           .Register<DashboardView>(ModuleNames.DashboardModule);
    }

    public void OnInitialized(IContainerProvider containerProvider)
    {
        // The view-to-view-model mapping is registered first so it is already in place when the
        // region creates the view.
        RegisterViewModels();
        _ = containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(RegionNames.MainView, ModuleNames.DashboardModule);
        // The pack URI is built from the running assembly's name, so the resource path follows the
        // assembly name instead of a fixed string.
        _merger.AddDictionaryResource(new Uri(
            $"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Resources/IndexResources.xaml"));
    }
    
    private void RegisterViewModels()
    {
        ViewModelLocationProvider.Register<DashboardView, DashboardVm>();
    }
}
