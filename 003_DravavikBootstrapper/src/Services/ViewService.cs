/*
 * Resolves views from the Unity container. A detachable view is attached to a resolved view
 * container that has been given the view manager and the optional layout. The shell is resolved
 * and shown.
 */
using System.Windows;
using Unity;
using Dravavik.Common.Contracts;
using Dravavik.Common.Persistence;

namespace Dravavik.Bootstrapper.Services
{
	public class ViewService : IViewService
	{
		private IUnityContainer _container;

		public ViewService(IUnityContainer container) => _container = container;

		public void Show(IDetachableView view, IViewManager viewManager, LayoutInfo? layoutInfo)
		{
			var viewContainer = _container.Resolve<IViewContainer>();
			viewContainer.ViewManager = viewManager;
			viewContainer.Attach(view);
			viewContainer.AdjustDisplay(layoutInfo);
		}

		public void LoadShell() => _container.Resolve<IShellView>().Show();
		public void Show(string region) => _container.Resolve<IViewContainer>().Attach(region);

		public void Close()
		{
		}
	}
}
