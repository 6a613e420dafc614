// Stand-in for Prism's region manager (Prism is not served here), written from the project's callers.
using System.Runtime.CompilerServices;
using System.Windows;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;

namespace Prism.Navigation.Regions
{
    public interface IRegionManager
    {
        /// <summary>Puts the view registered under viewName into the region, now if the region exists, else once it appears.</summary>
        IRegionManager RegisterViewWithRegion(string regionName, string viewName);

        /// <summary>Puts a T resolved from the container into the region, now if the region exists, else once it appears.</summary>
        IRegionManager RegisterViewWithRegion<T>(string regionName);

        /// <summary>Shows the view registered under target in the region, reusing one already there when it accepts.</summary>
        void RequestNavigate(string regionName, string target, INavigationParameters navigationParameters = null);
    }

    /// <summary>
    /// Keeps the application's regions by name. A control becomes a region through the RegionName
    /// attached property: the adapter that RegionAdapterMappings gives for its type makes the region,
    /// and the views registered for that name are resolved and added to it.
    /// </summary>
    public class RegionManager : Prism.Regions.IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        // The name each view was resolved under, so that navigation to that name finds it again.
        private static readonly ConditionalWeakTable<object, string> ViewNames = new ConditionalWeakTable<object, string>();

        private readonly IContainerProvider _container;
        private readonly RegionAdapterMappings _adapterMappings;
        private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();
        private readonly Dictionary<string, List<Func<object>>> _registeredViews = new Dictionary<string, List<Func<object>>>();

        public RegionManager(IContainerProvider container, RegionAdapterMappings adapterMappings)
        {
            _container = container;
            _adapterMappings = adapterMappings;
        }

        public static void SetRegionName(DependencyObject regionTarget, string regionName) => regionTarget.SetValue(RegionNameProperty, regionName);

        public static string GetRegionName(DependencyObject regionTarget) => (string)regionTarget.GetValue(RegionNameProperty);

        internal static string RegisteredName(object view) => ViewNames.TryGetValue(view, out var name) ? name : null;

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Without a container (the designer) there is nothing to fill the region from.
            if (e.NewValue is string name && ContainerLocator.Container?.Resolve<IRegionManager>() is RegionManager manager)
                manager.CreateRegion(d, name);
        }

        /// <summary>Makes the region for a control. A name given again moves the region to the new control.</summary>
        private void CreateRegion(DependencyObject regionTarget, string regionName)
        {
            var region = _adapterMappings.GetMapping(regionTarget.GetType()).Initialize(regionTarget, regionName);
            _regions[regionName] = region;
            if (_registeredViews.TryGetValue(regionName, out var factories))
            {
                foreach (var factory in factories)
                    region.Add(factory());
            }
        }

        public IRegionManager RegisterViewWithRegion(string regionName, string viewName)
            => Register(regionName, () => CreateView(() => _container.Resolve<object>(viewName), viewName));

        public IRegionManager RegisterViewWithRegion<T>(string regionName)
            => Register(regionName, () => CreateView(() => _container.Resolve<T>(), null));

        private IRegionManager Register(string regionName, Func<object> factory)
        {
            if (!_registeredViews.TryGetValue(regionName, out var factories))
                _registeredViews[regionName] = factories = new List<Func<object>>();
            factories.Add(factory);
            if (_regions.TryGetValue(regionName, out var region))
                region.Add(factory());
            return this;
        }

        public void RequestNavigate(string regionName, string target, INavigationParameters navigationParameters = null)
        {
            if (!_regions.TryGetValue(regionName, out var region))
                throw new KeyNotFoundException($"There is no region named {regionName}.");
            region.NavigationService.RequestNavigate(target, navigationParameters);
        }

        internal static object ResolveView(string name) => CreateView(() => ContainerLocator.Container.Resolve<object>(name), name);

        /// <summary>Resolves a view and, when it has no DataContext yet, gives it its view model.</summary>
        private static object CreateView(Func<object> resolve, string name)
        {
            var view = resolve();
            if (view.GetType() == typeof(object))
                throw new InvalidOperationException($"No view is registered under the name {name}.");
            if (name != null)
                ViewNames.AddOrUpdate(view, name);
            ViewModelLocator.AutoWire(view);
            return view;
        }
    }
}
