/*
 * Shows views and the shell by resolving them from the injected Unity container at call time; a
 * detachable view gets a resolved view container, which receives the manager, then the view, then
 * the layout.
 */
using Unity;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Persistence;

namespace Dravavik.Bootstrapper.Services
{
    public class ViewService : IViewService
    {
        IUnityContainer _container;

        public ViewService(IUnityContainer container)
        {
            _container = container;
        }

        public void Show(IDetachableView view, IViewManager viewManager, LayoutInfo layoutInfo)
        {
            IViewContainer viewContainer = _container.Resolve<IViewContainer>();
            viewContainer.ViewManager = viewManager;
            viewContainer.Attach(view);
            viewContainer.AdjustDisplay(layoutInfo);
        }

        public void LoadShell()
        {
            IShellView shell = _container.Resolve<IShellView>();
            shell.Show();
        }
        public void Close()
        {
            // nothing
        }

        /// <summary>
        /// Region overload attaches by name only, with no manager and no layout adjustment.
        /// </summary>
        public void Show(string region)
        {
            IViewContainer viewContainer = _container.Resolve<IViewContainer>();
            viewContainer.Attach(region);
        }
    }
}
