using System;
using System.Collections.Concurrent;
using System.Windows;
using Unity;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Persistence;

namespace Dravavik.Bootstrapper.Services
{
    /// <summary>
    /// The shell's view manager. It keeps the layout of each window by the window's view model,
    /// saves the shell window's layout per user and puts it back at the next login (return to last
    /// display), moves a tab into a window of its own (Detach) and back into the tab control it
    /// came from (ReAttach), and detaches again a view of a kind that was detached when its region
    /// refills.
    /// </summary>
    public class ViewManager : IViewManager
    {
        // MonitoringVm reads the shell layout under this key too.
        public const string ShellState = "ShellVmState";
        private readonly IUnityContainer _container;
        private readonly IViewService _viewService;
        private readonly ICacheService _cacheService;
        private readonly ConcurrentDictionary<object, LayoutInfo> _layoutMap = new();
        private readonly ConcurrentDictionary<IDetachableView, IViewContainer> _origins = new();
        private readonly ConcurrentDictionary<string, byte> _detachedKinds = new();

        public ViewManager(IUnityContainer container, IViewService viewService, ICacheService cacheService)
        {
            _container = container;
            _viewService = viewService;
            _cacheService = cacheService;
        }

        public void Detach(IDetachableView view, IViewContainer viewContainer)
        {
            if (view == null || viewContainer == null || !view.CanDetach)
            {
                return;
            }

            var layoutInfo = viewContainer.GetLayoutInfo()?.Clone();
            if (layoutInfo != null)
            {
                // Offset from the source so the new window does not cover it, in its own size.
                layoutInfo.Screen = new Point(layoutInfo.Screen.X + 50, layoutInfo.Screen.Y + 50);
                layoutInfo.WinState = WinState.Normal;
                layoutInfo.IsMaximized = false;
            }

            viewContainer.Detach(view);
            _origins[view] = viewContainer;
            _detachedKinds[view.GetType().FullName] = 0;
            _viewService.Show(view, this, layoutInfo);
        }

        public void Detach(string region) => _viewService.Show(region);

        public void ReAttach(IDetachableView view, IViewContainer viewContainer)
        {
            if (view == null)
            {
                return;
            }

            _detachedKinds.TryRemove(view.GetType().FullName, out _);
            UpdateState(view.DataContext, null);
            viewContainer?.Detach(view);
            if (_origins.TryRemove(view, out var origin))
            {
                origin.Attach(view);
            }
        }

        public bool IsDetached(IDetachableView view) => view != null && _detachedKinds.ContainsKey(view.GetType().FullName);

        /// <summary>
        /// A null layout forgets the window (it closed).
        /// </summary>
        public void UpdateState(object dataContext, LayoutInfo layoutInfo)
        {
            if (dataContext == null)
            {
                return;
            }

            if (layoutInfo == null)
            {
                _layoutMap.TryRemove(dataContext, out _);
            }
            else
            {
                _layoutMap[dataContext] = layoutInfo;
            }
        }

        public LayoutInfo GetLayoutInfo(object dataContext) =>
            dataContext != null && _layoutMap.TryGetValue(dataContext, out var layoutInfo) ? layoutInfo : null;

        /// <summary>
        /// Module windows keep their own state through their module's view manager; the shell has
        /// none besides its layout.
        /// </summary>
        public void MaterializeState(object dataContext, object state)
        {
        }

        public void ProcessState(object vmState, LayoutInfo layoutInfo)
        {
        }

        /// <summary>
        /// Saves the shell window's layout for the signed-in user.
        /// </summary>
        public void SaveState()
        {
            var shell = _container.Resolve<IShellView>();
            var layoutInfo = shell.GetLayoutInfo();
            if (layoutInfo != null)
            {
                _cacheService.SaveState(ShellState, new ShellVmState { LayoutInfo = layoutInfo }, true);
            }
        }

        /// <summary>
        /// Puts the shell window back where the user left it.
        /// </summary>
        public void LoadState()
        {
            var state = _cacheService.GetState<ShellVmState>(ShellState, true);
            if (state?.LayoutInfo != null)
            {
                _container.Resolve<IShellView>().AdjustDisplay(state.LayoutInfo);
            }
        }

        public void OnLogin()
        {
        }

        /// <summary>
        /// The detached windows close at logout (their view models dispose themselves), so what is
        /// known of them goes too.
        /// </summary>
        public void OnLogout()
        {
            _origins.Clear();
            _detachedKinds.Clear();
            foreach (var key in _layoutMap.Keys)
            {
                if (key is not Dravavik.Bootstrapper.ViewModels.ShellVm)
                {
                    _layoutMap.TryRemove(key, out _);
                }
            }
        }
    }
}
