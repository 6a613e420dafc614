/*
 * View model for one activity entry that exposes a command opening the audit-log search. The
 * constructor builds the command. When run, it resolves the navigation service from the Prism
 * container and navigates to the search module in the main view region with a searchType parameter
 * of AuditLog.
 */
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Windows.Input;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels
{
    public class ActivitItemVm : BindableBase
    {
        private bool _isVisibile;
        private ICommand _navigateToAuditLog;

        public ActivitItemVm()
        {
            NavigateToAuditLog = new DelegateCommand(ExecuteCommand);
        }

        public ActivityType ActivityType { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Only this property raises change notification through SetProperty; the others are plain
        /// auto-properties.
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisibile; }
            set { SetProperty(ref _isVisibile, value); }
        }

        public DateTime Date { get; set; }

        public ICommand NavigateToAuditLog
        {
            get { return _navigateToAuditLog; }
            set { SetProperty(ref _navigateToAuditLog, value); }
        }

        private void ExecuteCommand()
        {
            var navigationParameters = new NavigationParameters { { "searchType", SearchTypes.AuditLog } };
            ContainerLocator.Container.Resolve<INavigationService>().Navigate(Common.Modules.SearchModule, navigationParameters, RegionNames.MainView);            
        }
    }
}
