/*
 * Holds the tab list for the mini monitoring view and routes toolbar commands to the active tab.
 * The constructor adds one TabContentLayoutVm, so Items is non-empty from the start. GetCurrentTab
 * treats the first item as the active tab. ChangeLayoutCommand and GroupActionCommand act only
 * when that item is a TabContentLayoutVm, and do nothing otherwise. ExecuteAddItem only ever adds
 * layout view models.
 */
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Services;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Monitoring.Contracts;
using Dravavik.Monitoring.ViewModels;
using System.Collections.ObjectModel;
using System.Windows;
using Unity;

namespace Dravavik.Monitoring.DravavikMini.ViewModels
{
    public class MiniTabVm : LocaleVm
    {
        private readonly IResourceService _resourceService;
        private readonly IDialogService _dialogService;
        private readonly IVmdcMonitoringService _vmdcMonitoringService;

        public MiniTabVm(IDialogService dialogService, IResourceService resourceService, INotificationService notificationService, IVmdcMonitoringService vmdcMonitoringService)
        {
            _notificationService = notificationService;
            _resourceService = resourceService;
            _dialogService = dialogService;
            _vmdcMonitoringService = vmdcMonitoringService;
            // The services must be assigned above first, because GetLayoutVm passes them into the
            // new layout view model.
            ExecuteAddItem(GetLayoutVm());
        }

        private TabContentLayoutVm GetLayoutVm()
        {
            return new TabContentLayoutVm(_dialogService, _resourceService, _authZService, _vmdcMonitoringService);
        }

        private ObservableCollection<TabContentVm> _items = new ObservableCollection<TabContentVm>();

        public ObservableCollection<TabContentVm> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        private DelegateCommand _changeLayoutCommand;

        /// <summary>
        /// Created lazily on first binding; its CanExecute always returns true, so the real gating
        /// is the tab's own ChangeLayout check below.
        /// </summary>
        public DelegateCommand ChangeLayoutCommand => _changeLayoutCommand ??= new DelegateCommand(ExecuteChangeLayoutCommand, CanExecuteChangeLayoutCommand);

        private DelegateCommand<string> _groupActionCommand;

        public DelegateCommand<string> GroupActionCommand => _groupActionCommand ??= new DelegateCommand<string>(ExecuteGroupActionCommand, CanExecuteGroupActionCommand);

        /// <summary>
        /// The action string is passed unchanged to the active layout tab. Nothing happens when
        /// there is no tab or the first tab is not a layout view model.
        /// </summary>
        private async void ExecuteGroupActionCommand(string action)
        {
            if (GetCurrentTab() is TabContentLayoutVm vm)
            {
                await vm.InvokeGroupAction(action);
            }
        }

        private bool CanExecuteGroupActionCommand(string action)
        {
            return true;
        }

        private bool CanExecuteChangeLayoutCommand()
        {
            return true;
        }

        private void ExecuteChangeLayoutCommand()
        {
            // Asks the tab's own ChangeLayout command before executing it, so a disabled layout
            // change in the tab is respected here.
            if (GetCurrentTab() is TabContentLayoutVm vm && vm.ChangeLayout.CanExecute())
            {
                vm.ChangeLayout.Execute();
            }
        }

        /// <summary>
        /// The active tab is always index 0, whatever else Items holds. Returns null when the
        /// collection is null or empty.
        /// </summary>
        private TabContentVm GetCurrentTab()
        {
            if (Items is { } && Items.Any() && Items.Count > 0)
            {
                return Items[0];
            }

            return null;
        }

        private void ExecuteAddItem(TabContentVm tabContentVm)
        {
            // Any argument that is not a TabContentLayoutVm, including null, is replaced by a
            // fresh layout view model. So Items only receives layout tabs.
            TabContentLayoutVm itemVm = tabContentVm is TabContentLayoutVm ? (tabContentVm as TabContentLayoutVm) : GetLayoutVm();
            Items.Add(itemVm);
            // Queued on the UI dispatcher so bound buttons re-query CanExecute after the add.
            // Without a running Application, the null-conditionals skip the refresh.
            System.Windows.Application.Current?.Dispatcher?.BeginInvoke(() => ChangeLayoutCommand?.RaiseCanExecuteChanged());
        }
    }
}
