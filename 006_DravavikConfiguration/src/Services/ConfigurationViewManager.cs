/*
 * Provides the configuration module's view manager. Only Detach(string) does real work: it
 * resolves the configuration view and view model from the container, marks the view model to be
 * disposed on logout, and shows the view through the view service with this manager as its owner.
 * The other members do nothing or return fixed values, with GetLayoutInfo giving null and
 * IsDetached giving false.
 */
using System.Xml.Serialization;
using Unity;
using Dravavik.Common.Contracts;
using Dravavik.Configuration.ViewModels;
using Dravavik.Configuration.Views;
using Dravavik.Common.Persistence;

namespace Dravavik.Configuration.Services;

public class ConfigurationViewManager : IViewManager
{
    private readonly IUnityContainer _container;

    private readonly IViewService _viewService;
    private IViewManager _viewManager;

    public ConfigurationViewManager(IViewManager viewManager, IViewService viewService, IUnityContainer container)
    {
        _container = container;
        _viewManager = viewManager;
        _viewService = viewService;
    }

    public void ProcessState(object vmState, LayoutInfo layoutInfo)
    {
    }

    public void MaterializeState(object dataContext, object state)
    {

    }

    public LayoutInfo GetLayoutInfo(object dataContext)
    {
        return null;
    }

    public void UpdateState(object dataContext, LayoutInfo layoutInfo)
    {
    }

    public void Detach(IDetachableView view, IViewContainer viewContainer)
    {
    }

    public void Detach(string region)
    {
        // Both are resolved from the container on every call, so container registrations decide
        // whether each call gets new instances.
        var view = _container.Resolve<ConfigView>();
        var viewModel = _container.Resolve<ConfigVm>();
        viewModel.DisposeOnLogout = true;
        view.DataContext = viewModel;
        // Passing this manager means the shown view is handled through these no-op members rather
        // than the injected view manager.
        _viewService.Show(view, this);
    }

    public bool IsDetached(IDetachableView view)
    {
        return false;
    }

    public void ReAttach(IDetachableView view, IViewContainer viewContainer)
    {
    }

    public void SaveState()
    {
    }

    public void LoadState()
    {
    }

    public void OnLogin()
    {
    }

    public void OnLogout()
    {
    }

}
