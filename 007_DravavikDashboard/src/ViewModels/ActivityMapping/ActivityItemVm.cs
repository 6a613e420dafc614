/*
 * Represents one activity shown in a calendar day cell. Its command opens the search module's
 * audit log in the main view region, filtered to this item's activity type and date, but only when
 * audit-log navigation was allowed at construction.
 */
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Dashboard.Models;

namespace Dravavik.Dashboard.ViewModels.ActivityMapping
{
    public class ActivityItemVm : BindableBase
    {
        private bool _allowNavigationToAuditLog;
        /// <summary>
        /// The permission is fixed when the item is built, so a later change affects only items
        /// created afterwards.
        /// </summary>
        public ActivityItemVm(bool allowNavigation)
        {
            _allowNavigationToAuditLog = allowNavigation;
            NavigateToAuditLog = new DelegateCommand(ExecuteCommand);
        }

        public ActivityType ActivityType { get; set; }
        public string Name { get; set; }

        private bool _isVisible;
        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public DateTime Date { get; set; }

        private ICommand _navigateToAuditLog;
        public ICommand NavigateToAuditLog
        {
            get { return _navigateToAuditLog; }
            set { SetProperty(ref _navigateToAuditLog, value); }
        }

        private void ExecuteCommand()
        {
            // When navigation is not allowed, the command can still be executed but does nothing.
            if (_allowNavigationToAuditLog)
            {
                // The date is passed as dd-MM-yyyy text, unlike the yyyy-MM-dd keys used when
                // activities are fetched.
                var parameters = new NavigationParameters
                {
                    { "searchType", SearchTypes.AuditLog },
                    { "activityType", ActivityType },
                    { "activityDate", Date.ToString("dd-MM-yyyy") }
                };

                ContainerLocator.Container.Resolve<INavigationService>().Navigate(Modules.SearchModule, parameters, RegionNames.MainView);
            }
        }
    }
}
