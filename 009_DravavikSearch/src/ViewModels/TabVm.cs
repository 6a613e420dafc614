/*
 * Drives the search tab strip by keeping the selected search type's view model and navigating the
 * SearchTabView region when a tab is picked or a navigation names a search type. Module activation
 * and deactivation are forwarded to the selected view model. Logout, license expiry and disposal
 * end in navigation back to the thumbnail search. A _navigating flag is held around each
 * navigation call so that selection changes raised by the navigation itself do not start another
 * one.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Search.Module;

namespace Dravavik.Search.ViewModels
{
    internal class TabVm : ModuleVmBase
    {
        private readonly INavigationService _navigationService;
        private readonly IEventAggregator _eventAggregator;
        private bool _isExpanded;
        private object _selectedItem;
        private SearchVm _selectedSearchVm;
        /// <summary>
        /// True only while a Navigate call runs; SelectedSearchVm reads it to avoid navigating
        /// re-entrantly.
        /// </summary>
        private bool _navigating;
        private ICommand _toggleSliderCommand;

        public List<SearchVm> VmCollection { get; set; }

        public TabVm(List<SearchVm> vmCollection, INavigationService navigationService,
            IEventAggregator eventAggregator)
        {
            // Starts expanded; ToggleSliderCommand flips the state.
            IsExpanded = true;
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        public object SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        /// <summary>
        /// Set by the tab the user picks: the tab region is navigated to that search type, so its
        /// view model is told it is reached (a tab that a navigation selects is not navigated again).
        /// </summary>
        public SearchVm SelectedSearchVm
        {
            get => _selectedSearchVm;
            set
            {
                // Clearing the selection, or setting the same tab again, navigates nowhere.
                if (SetProperty(ref _selectedSearchVm, value) && value != null && !_navigating)
                    Navigate(value.SearchType, null);
            }
        }

        public ICommand ToggleSliderCommand
        {
            get
            {
                return _toggleSliderCommand ??= new DelegateCommand(() =>
                {
                    IsExpanded = !IsExpanded;
                });
            }
        }

        public void ChangePlayerState(bool isActivated)
        {
            SelectedSearchVm?.ChangePlayerState(isActivated);
        }

        public void OnModuleActivated()
        {
            // Initialize re-runs on every activation before playback is resumed.
            SelectedSearchVm?.Initialize();
            SelectedSearchVm?.ChangePlayerState(true);
        }

        public void OnModuleDeActivated()
        {
            SelectedSearchVm?.ChangePlayerState(false);
        }

        public void LoadView(Prism.Navigation.Regions.NavigationContext navigationContext)
        {
            // A "searchType" parameter switches the tab and passes all parameters along; without
            // one, the current search handles them, for example an "id" selects an item.
            object obj = navigationContext.Parameters["searchType"];
            if (obj != null)
            {
                Navigate(obj.ToString(), navigationContext.Parameters);
            }
            else
                SelectedSearchVm?.Load(navigationContext);
        }

        public void ConfirmNavigationRequest(System.Action<bool> actionChain)
        {
            if (SelectedSearchVm == null)
            {
                // With no search selected there is nothing to consult, so navigation proceeds.
                actionChain(true);
            }
            else
            {
                SelectedSearchVm.ConfirmNavigationRequest(actionChain);
            }
        }

        public void Logout()
        {
            Navigate(SearchTypes.Thumbnail, null);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Disposal takes the license-expiry path: it publishes ResetSearchEvent and navigates
            // back to the thumbnail search.
            OnLicenseExpired();
        }

        public void OnLicenseExpired()
        {
            // The reset event is published before navigating back to the thumbnail search.
            _eventAggregator.GetEvent<ResetSearchEvent>().Publish();
            Navigate(SearchTypes.Thumbnail, null);
        }

        public void OnLicenseRestored()
        {
        }

        private void Navigate(string searchType, INavigationParameters parameters)
        {
            _navigating = true;
            try
            {
                _navigationService.Navigate(searchType, parameters, RegionNames.SearchTabView);
            }
            finally
            {
                // Cleared in finally so that a throwing navigation does not leave later tab picks
                // unable to navigate.
                _navigating = false;
            }
        }
    }
}
