// Stand-in for Prism's region types (Prism is not served here), written from the project's callers.
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Prism.Navigation.Regions
{
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
    }

    /// <summary>A named place in the UI that holds views, some of which are active (shown).</summary>
    public interface IRegion
    {
        string Name { get; set; }

        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        IRegionNavigationService NavigationService { get; set; }

        void Add(object view);

        void Activate(object view);
    }

    internal sealed class ViewsCollection : ObservableCollection<object>, IViewsCollection
    {
    }

    /// <summary>A region in which the caller decides which views are active.</summary>
    public class Region : IRegion
    {
        private readonly ViewsCollection _views = new ViewsCollection();
        private readonly ViewsCollection _activeViews = new ViewsCollection();

        public string Name { get; set; }

        public IViewsCollection Views => _views;

        public IViewsCollection ActiveViews => _activeViews;

        public IRegionNavigationService NavigationService { get; set; }

        public virtual void Add(object view)
        {
            if (view == null)
                throw new ArgumentNullException(nameof(view));
            if (!_views.Contains(view))
                _views.Add(view);
        }

        public virtual void Activate(object view)
        {
            if (!_views.Contains(view))
                throw new ArgumentException("The view is not in the region.", nameof(view));
            if (!_activeViews.Contains(view))
                _activeViews.Add(view);
        }

        protected void Deactivate(object view) => _activeViews.Remove(view);
    }

    /// <summary>A region that shows one view at a time: activating a view deactivates the others.</summary>
    public class SingleActiveRegion : Region
    {
        public override void Activate(object view)
        {
            foreach (var active in ActiveViews.Where(v => !ReferenceEquals(v, view)).ToArray())
                Deactivate(active);
            base.Activate(view);
        }
    }

    /// <summary>A region in which every view that is added is active.</summary>
    public class AllActiveRegion : Region
    {
        public override void Add(object view)
        {
            base.Add(view);
            base.Activate(view);
        }
    }
}
