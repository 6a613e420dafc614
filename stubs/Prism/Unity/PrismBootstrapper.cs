// Stand-in for Prism.Unity's bootstrapper (Prism is not served here), written from the project's callers.
using System.Windows;
using System.Windows.Controls;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Navigation.Regions;
using Unity;

namespace Prism.Unity
{
    /// <summary>
    /// Starts the application on a Unity container, in this order: view model locator, container,
    /// RegisterTypes, module catalog, region adapters, shell, modules (each module's RegisterTypes,
    /// then each module's OnInitialized), OnInitialized (which shows the shell).
    /// </summary>
    public abstract class PrismBootstrapper
    {
        private UnityContainerExtension _containerExtension;
        private IModuleCatalog _moduleCatalog;

        protected IContainerProvider Container => _containerExtension;

        private DependencyObject _shell;

        public void Run()
        {
            ConfigureViewModelLocator();
            _containerExtension = new UnityContainerExtension();
            ContainerLocator.SetContainerExtension(_containerExtension);
            RegisterRequiredTypes(_containerExtension);
            RegisterTypes(_containerExtension);

            _moduleCatalog = CreateModuleCatalog();
            _moduleCatalog.Initialize();
            ConfigureRegionAdapterMappings(Container.Resolve<RegionAdapterMappings>());

            var shell = CreateShell();
            if (shell != null)
            {
                _shell = shell;
                ViewModelLocator.AutoWire(shell);
                InitializeShell(shell);
            }
            InitializeModules();
            OnInitialized();
        }

        private static void RegisterRequiredTypes(UnityContainerExtension container)
        {
            container.RegisterSingleton<IEventAggregator, EventAggregator>()
                .RegisterSingleton<RegionAdapterMappings>()
                .RegisterSingleton<IRegionBehaviorFactory, RegionBehaviorFactory>();
            var regionManager = new RegionManager(container, container.Resolve<RegionAdapterMappings>());
            container.Instance.RegisterInstance<IRegionManager>(regionManager);
            container.Instance.RegisterInstance<Prism.Regions.IRegionManager>(regionManager);
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract DependencyObject CreateShell();

        protected virtual IModuleCatalog CreateModuleCatalog() => new ModuleCatalog();

        /// <summary>Maps ContentControl and ItemsControl (and so every control derived from them) to their adapters.</summary>
        protected virtual void ConfigureRegionAdapterMappings(RegionAdapterMappings regionAdapterMappings)
        {
            regionAdapterMappings.RegisterMapping(typeof(ContentControl), Container.Resolve<ContentControlRegionAdapter>());
            regionAdapterMappings.RegisterMapping(typeof(ItemsControl), Container.Resolve<ItemsControlRegionAdapter>());
        }

        /// <summary>View models are built by the container, so their dependencies are injected.</summary>
        protected virtual void ConfigureViewModelLocator()
        {
            ViewModelLocationProvider.SetDefaultViewModelFactory((view, type) => Container.Resolve(type));
        }

        protected virtual void InitializeShell(DependencyObject shell)
        {
            if (shell is Window window && Application.Current != null)
                Application.Current.MainWindow = window;
        }

        protected virtual void InitializeModules()
        {
            var modules = _moduleCatalog.Modules.Select(type => (IModule)Container.Resolve(type)).ToList();
            foreach (var module in modules)
                module.RegisterTypes(_containerExtension);
            foreach (var module in modules)
                module.OnInitialized(_containerExtension);
        }

        protected virtual void OnInitialized()
        {
            if (_shell is Window window)
                window.Show();
        }
    }
}
