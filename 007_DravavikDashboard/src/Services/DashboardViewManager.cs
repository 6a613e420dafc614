/*
 * Implements the view manager contract for the dashboard, where only Detach(string) does any work.
 * It builds a new DashboardView and DashboardVm from the Unity container, marks the view model for
 * disposal on logout, and shows the view through the view service. The state, layout, reattach and
 * login members do nothing, GetLayoutInfo returns null and IsDetached always reports false.
 */
using Dravavik.Common.Contracts;
using Dravavik.Common.Persistence;
using Dravavik.Dashboard.ViewModels;
using Dravavik.Dashboard.Views;
using Unity;

namespace Dravavik.Dashboard.Services;

public class DashboardViewManager : IViewManager
{
    private readonly IUnityContainer _container;
    private readonly IViewService _viewService;
    private IViewManager _viewManager;

    public DashboardViewManager(IViewManager viewManager, IViewService viewService,IUnityContainer container)
    {
       _container= container;
        _viewManager = viewManager;
        _viewService = viewService;
    }
    public LayoutInfo GetLayoutInfo(object dataContext)
    {
        return null;
    }
    public void MaterializeState(object dataContext, object state)
    {

    }
    public void UpdateState(object dataContext, LayoutInfo layoutInfo)
    {

    }
    public void ProcessState(object vmState, LayoutInfo layoutInfo)
    {

    }

    public void Detach(IDetachableView view, IViewContainer viewContainer)
    {
       

    }
    public void Detach(string region)
    {

        // A new view and view model are resolved from the container, linked through DataContext
        // and shown through the view service with this manager as their owner.
        DashboardView view = _container.Resolve<DashboardView>();
        DashboardVm vm = _container.Resolve<DashboardVm>();
        // This flag is set before the view is shown, so the shown view model is already marked for
        // disposal on logout.
        vm.DisposeOnLogout = true;
        view.DataContext = vm;

        _viewService.Show(view, this, null);
    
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
