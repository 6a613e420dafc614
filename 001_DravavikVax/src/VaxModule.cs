using System.Reactive.Linq;
using System.Reflection;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Vax.ViewModels;
using Dravavik.Vax.Views;
using Prism.Navigation.Regions;
using Prism.Mvvm;

namespace Dravavik.Vax;

[Module(ModuleName = "VaxModule")]
public class VaxModule : IModule
{
    private readonly IMergeDictionaryRegistry _merger;

    public VaxModule(IMergeDictionaryRegistry merger)
    {
        _merger = merger;
    }


    #region Methods

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // The view is registered under this name, so the name-based RegisterViewWithRegion below
        // can resolve it.
        containerRegistry.Register<VaxModuleView>(Common.Modules.VaxModule)
            .Register<VaxContentVm>();
    }


    public void OnInitialized(IContainerProvider containerProvider)
    {
        RegisterViewModels();

        // MainView gets the named registration and VaxView gets the type, so the view is resolved
        // separately for each region.
        containerProvider.Resolve<IRegionManager>()
            .RegisterViewWithRegion(Common.RegionNames.MainView, Common.Modules.VaxModule)
            .RegisterViewWithRegion<VaxModuleView>(Common.RegionNames.VaxView);
        // After the views (and VaxModuleVm) exist, so the partner list replayed at once reaches it.
        PublishVaxConfig(containerProvider.Resolve<IResourceService>(), containerProvider.Resolve<IAuthZService>(), containerProvider.Resolve<IEventAggregator>());
        // The pack URI is built from this assembly's name, so the resource path still resolves if
        // the assembly is renamed.
        _merger.AddDictionaryResource(
            new Uri($"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Resources/VaxResources.xaml"));
    }

    /// <summary>
    /// The access-control page is served by the VAX partner (the partner named "VAX", as the action
    /// plans find it): each partner list, loaded after login, publishes its address, and a list
    /// without it (such as the empty one at logout) hides the tab. The tab needs the VAX access-control
    /// licence too; the licence data arrives apart from the list, so each of the two publishes again.
    /// </summary>
    public static IDisposable PublishVaxConfig(IResourceService resourceService, IAuthZService authZService, IEventAggregator eventAggregator) =>
        resourceService.ExternalPartnersStream
            .CombineLatest(authZService.AuthUpdateStream, (v, _) => authZService.LicAllowVAXAccessControl
                ? v?.FirstOrDefault(p => p.Name == "VAX")?.PartnerDevice?.EndPoint
                : null)
            .Subscribe(v => eventAggregator.GetEvent<VaxConfigEvent>().Publish(new VaxConfigContext
            {
                IsVisible = v != null,
                IsEnabled = v != null,
                Url = v == null ? null : $"https://{v.Host}:{v.Port}/index.html"
            }));

    private void RegisterViewModels()
    {
        // Maps the view to VaxModuleVm, so view-model auto-wiring supplies the view's DataContext.
        ViewModelLocationProvider.Register<VaxModuleView, VaxModuleVm>();
    }

    #endregion
}
