using System.Reflection;
using Prism.Ioc;
using Prism.Modularity;
using Dravavik.Common.Contracts;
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
        // The pack URI is built from this assembly's name, so the resource path still resolves if
        // the assembly is renamed.
        _merger.AddDictionaryResource(
            new Uri($"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/Resources/VaxResources.xaml"));
    }

    private void RegisterViewModels()
    {
        // Maps the view to VaxModuleVm, so view-model auto-wiring supplies the view's DataContext.
        ViewModelLocationProvider.Register<VaxModuleView, VaxModuleVm>();
    }

    #endregion
}
