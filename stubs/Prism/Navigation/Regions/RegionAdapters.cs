// Stand-in for Prism's region adapters (Prism is not served here), written from the project's callers.
using System.Collections.Specialized;
using System.Windows.Controls;

namespace Prism.Navigation.Regions
{
    /// <summary>
    /// Handed to every region adapter. The project's adapters only pass it on to their base, so
    /// this stand-in attaches no behaviours of its own.
    /// </summary>
    public interface IRegionBehaviorFactory
    {
    }

    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
    }

    /// <summary>Makes a region for a control and keeps the control showing the region's views.</summary>
    public interface IRegionAdapter
    {
        IRegion Initialize(object regionTarget, string regionName);
    }

    public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
    {
        protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory)
        {
        }

        public IRegion Initialize(object regionTarget, string regionName)
        {
            var target = regionTarget as T
                ?? throw new InvalidOperationException($"{GetType().Name} cannot adapt a {regionTarget?.GetType().Name ?? "null"}; it needs a {typeof(T).Name}.");
            var region = CreateRegion();
            region.Name = regionName;
            // Adapters subscribe to the navigation service's events, so it comes first.
            region.NavigationService = new RegionNavigationService(region, RegionManager.ResolveView);
            Adapt(region, target);
            return region;
        }

        protected abstract void Adapt(IRegion region, T regionTarget);

        protected abstract IRegion CreateRegion();
    }

    /// <summary>Shows the region's active view as the control's Content; the first view added becomes active.</summary>
    public class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
    {
        public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ContentControl regionTarget)
        {
            region.ActiveViews.CollectionChanged += (_, _) => regionTarget.Content = region.ActiveViews.FirstOrDefault();
            region.Views.CollectionChanged += (_, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add && !region.ActiveViews.Any())
                    region.Activate(e.NewItems[0]);
            };
        }

        protected override IRegion CreateRegion() => new SingleActiveRegion();
    }

    /// <summary>Shows every view of the region as an item of the control.</summary>
    public class ItemsControlRegionAdapter : RegionAdapterBase<ItemsControl>
    {
        public ItemsControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ItemsControl regionTarget)
        {
            if (regionTarget.Items.Count > 0)
                throw new InvalidOperationException("An ItemsControl that holds items of its own cannot be a region.");
            regionTarget.ItemsSource = region.Views;
        }

        protected override IRegion CreateRegion() => new AllActiveRegion();
    }

    /// <summary>Which adapter serves which control type; a control without its own entry uses its nearest base type's.</summary>
    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> _mappings = new Dictionary<Type, IRegionAdapter>();

        public void RegisterMapping(Type controlType, IRegionAdapter adapter)
        {
            if (controlType == null)
                throw new ArgumentNullException(nameof(controlType));
            _mappings[controlType] = adapter ?? throw new ArgumentNullException(nameof(adapter));
        }

        public IRegionAdapter GetMapping(Type controlType)
        {
            for (var type = controlType; type != null; type = type.BaseType)
            {
                if (_mappings.TryGetValue(type, out var adapter))
                    return adapter;
            }
            throw new KeyNotFoundException($"No region adapter is registered for {controlType.Name}.");
        }
    }
}
