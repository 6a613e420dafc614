/*
 * Implements the view-manager contract for search, but only detaching by region does any work: it
 * resolves a new module view and view model from the container, binds them and hands the view to
 * the view service to show. The other members have empty bodies or return a fixed null or false.
 */
using System.Windows;
using Unity;
using Dravavik.Common.Contracts;
using Dravavik.Common.Persistence;
using Dravavik.Common.UI.Controls;
using Dravavik.Search.ViewModels;
using Dravavik.Search.Views;

namespace Dravavik.Monitoring.Services;

public class SearchViewManager : IViewManager {
   private IUnityContainer _container;
   private IViewService _viewService;
   private IViewManager _viewManager;

   public SearchViewManager(IViewManager viewManager, IViewService viewService, IUnityContainer container) {
      _container = container;
      _viewManager = viewManager;
      _viewService = viewService;
   }

   public LayoutInfo GetLayoutInfo(object dataContext) {
      return null;
   }

   public void UpdateState(object dataContext, LayoutInfo layoutInfo) {
   }

   public void ProcessState(object vmState, LayoutInfo layoutInfo) {
   }

   public void MaterializeState(object dataContext, object state) {
   }

   public void SaveState() {
   }

   public void LoadState() {
   }

   public void Detach(IDetachableView view, IViewContainer viewContainer) {
   }

   public void Detach(string region) {
      var view = _container.Resolve<ModuleView>();
      var vm = _container.Resolve<ModuleVm>();
      // The flag is set on the view model before it becomes the DataContext. The region argument
      // plays no part in what gets resolved.
      vm.DisposeOnLogout = true;
      view.DataContext = vm;
      _viewService.Show(view, this, null);
   }

   public bool IsDetached(IDetachableView view) {
      return false;
   }

   public void ReAttach(IDetachableView view, IViewContainer viewContainer) {
   }

   public void OnLogin() {
   }

   public void OnLogout() {
   }
}
