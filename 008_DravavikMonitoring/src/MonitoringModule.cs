using System.Reflection;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Navigation.Regions;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Monitoring.Contracts;
using Dravavik.Monitoring.Services;
using Dravavik.Monitoring.ViewModels;
using Dravavik.Monitoring.Views;

namespace Dravavik.Monitoring;

/// <summary>
/// The module name is the one Common's Modules.MonitoringModule gives; the shell navigates the
/// main region to the view registered under it.
/// </summary>
[Module(ModuleName = nameof(MonitoringModule))]
public class MonitoringModule : IModule
{
    private readonly IMergeDictionaryRegistry _merger;

    public MonitoringModule(IMergeDictionaryRegistry merger)
    {
        _merger = merger;
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        containerRegistry
            .RegisterSingleton<IVmdcMonitoringService, VmdcMonitoringService>()
            .RegisterSingleton<IViewManager, MonitoringViewManager>(nameof(MonitoringViewManager))
            .RegisterSingleton<IAuditLogger, MonitorAuditLogger>(LoggerCategory.MonitoringLogger)
            .Register<MonitoringVm>()
            .Register<TabVm>()
            .Register<MonitoringResourceVm>()
            .Register<TabContentView>()
            .Register<GridContainerControl>()
            .Register<GridCatalogue>()
            .Register<MonitoringView>(Modules.MonitoringModule);
    }

    /// <summary>
    /// The view-model mapping is registered before the view is placed in the region.
    /// </summary>
    public void OnInitialized(IContainerProvider containerProvider)
    {
        ViewModelLocationProvider.Register<MonitoringView, MonitoringVm>();
        containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(RegionNames.MainView, Modules.MonitoringModule);
        // The layout templates of the grids and the layout picker of the change-layout dialog.
        _merger.AddDictionaryResource(new Uri(
            $"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Resources/MonitoringResources.xaml"));
    }
}
