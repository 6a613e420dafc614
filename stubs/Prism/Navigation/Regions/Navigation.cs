// Stand-in for Prism's region navigation types (Prism is not served here), written from the project's callers.
using Prism.Navigation;

namespace Prism.Navigation.Regions
{
    /// <summary>A view or view model that is told when region navigation reaches or leaves it.</summary>
    public interface IRegionAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        /// <summary>True when this existing instance should be shown again instead of a new one.</summary>
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface INavigationAware : IRegionAware
    {
    }

    /// <summary>An active view or view model that may hold up or refuse navigation away from it.</summary>
    public interface IConfirmNavigationRequest : IRegionAware
    {
        void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
    }

    public class NavigationContext
    {
        public NavigationContext(Uri uri, INavigationParameters parameters)
        {
            Uri = uri;
            Parameters = parameters ?? new NavigationParameters();
        }

        /// <summary>The navigation target: the name the view was registered under.</summary>
        public Uri Uri { get; }

        public INavigationParameters Parameters { get; }
    }

    public class RegionNavigationEventArgs : EventArgs
    {
        public RegionNavigationEventArgs(NavigationContext navigationContext)
        {
            NavigationContext = navigationContext;
        }

        public NavigationContext NavigationContext { get; }

        public Uri Uri => NavigationContext.Uri;
    }

    public interface IRegionNavigationService
    {
        /// <summary>Raised once a navigation has shown its target.</summary>
        event EventHandler<RegionNavigationEventArgs> Navigated;

        void RequestNavigate(string target, INavigationParameters navigationParameters);
    }

    /// <summary>
    /// Navigates one region to the view registered under a name: the active views confirm and are
    /// told they are left, an existing view that accepts the request is reused (or a new one is
    /// resolved and added), then it is activated and told it is reached.
    /// </summary>
    public class RegionNavigationService : IRegionNavigationService
    {
        private readonly IRegion _region;
        private readonly Func<string, object> _createView;

        public RegionNavigationService(IRegion region, Func<string, object> createView)
        {
            _region = region;
            _createView = createView;
        }

        public event EventHandler<RegionNavigationEventArgs> Navigated;

        public void RequestNavigate(string target, INavigationParameters navigationParameters)
        {
            var context = new NavigationContext(new Uri(target, UriKind.RelativeOrAbsolute), navigationParameters);
            var activeViews = _region.ActiveViews.ToArray();
            var confirmers = activeViews.SelectMany(Participants).OfType<IConfirmNavigationRequest>().ToArray();
            Confirm(confirmers, 0, context, () => Navigate(context, activeViews));
        }

        private static void Confirm(IConfirmNavigationRequest[] confirmers, int index, NavigationContext context, Action proceed)
        {
            if (index == confirmers.Length)
            {
                proceed();
                return;
            }
            confirmers[index].ConfirmNavigationRequest(context, canNavigate =>
            {
                if (canNavigate)
                    Confirm(confirmers, index + 1, context, proceed);
            });
        }

        private void Navigate(NavigationContext context, object[] activeViews)
        {
            foreach (var aware in activeViews.SelectMany(Participants).OfType<IRegionAware>())
                aware.OnNavigatedFrom(context);

            var target = context.Uri.OriginalString;
            var view = _region.Views.FirstOrDefault(v => IsTarget(v, target, context));
            if (view == null)
            {
                view = _createView(target);
                _region.Add(view);
            }
            _region.Activate(view);

            foreach (var aware in Participants(view).OfType<IRegionAware>())
                aware.OnNavigatedTo(context);
            Navigated?.Invoke(this, new RegionNavigationEventArgs(context));
        }

        private static bool IsTarget(object view, string target, NavigationContext context)
        {
            var registered = RegionManager.RegisteredName(view);
            if (registered != target && view.GetType().Name != target && view.GetType().FullName != target)
                return false;
            return Participants(view).OfType<IRegionAware>().All(a => a.IsNavigationTarget(context));
        }

        /// <summary>The view and, when it differs, its view model.</summary>
        private static IEnumerable<object> Participants(object view)
        {
            yield return view;
            if (view is System.Windows.FrameworkElement element && element.DataContext != null && !ReferenceEquals(element.DataContext, view))
                yield return element.DataContext;
        }
    }
}
