/*
 * Drives the client settings dialog: it owns the ordered list of settings pages, shows them as
 * tabs, and routes OK, Cancel and tab changes to the open page. Each page is filled from the user
 * settings stream, and OK saves the open page into the service's model before the whole model is
 * persisted asynchronously. Switching away from a page with unsaved edits opens a second dialog,
 * and its Save, Don't Save or other outcome is applied to the page left behind. Property changes
 * on any page re-evaluate whether OK and Cancel are enabled.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Dravavik.Bootstrapper.ViewModels.UserSettings;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels
{	
	public class UserSettingsVm : LocaleVm
	{
        private IDisposable _subscription;
        private readonly IDialogService _dialogService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly DialogVm _dialogVm;
        private readonly DialogVm _unsavedChangesDialogVm;
        private int _previousTabIndex;
        private int _selectedTabIndex;
        private DelegateCommand<SettingsVmBase> _tabClickedCommand;
        private DelegateCommand _showUserSettings;
        private ICommand _closeDialogCommand;
        private ICommand _okDialogCommand;
        public List<SettingsVmBase> SettingsVm { get; set; }
        /// <summary>
        /// Static, so it is shared by every instance; it is false while pages are being
        /// initialized, which disables OK and the non-dialog Cancel during loading.
        /// </summary>
        private static bool CanRaiseEvent { get; set; }

        public UserSettingsVm(IDialogService dialogService, IEnumerable<SettingsVmBase> settingsVms, IAuthService authService, IUserSettingsService userSettingsService)
		{
			// Pages are sorted by Order, and SelectedTabIndex indexes this sorted list; e.g. auto
			// login (8) comes before app servers (9) and alarms (10).
			SettingsVm = settingsVms.OrderBy(v => v.Order).ToList();
			SettingsVm.ForEach(v => v.PropertyChanged += V_PropertyChanged);
            _authService = authService;
            _userSettingsService = userSettingsService;
            _dialogService = dialogService;
			_dialogVm = new DialogVm() { Margin = new Thickness(0, 100, 0, 0), Width = 800, Height = 610, ShowHeader = true, Header = "client_settings", CancelCommand = CloseDialogCommand, OkCommand = OkDialogCommand };
			var unsavedChangesVm = new UnsavedChangesVm() { Content = "Would you like to save changes you made in the screen ?" };
			unsavedChangesVm.OnAction += _unsavedChangesVm_OnAction;
			_unsavedChangesDialogVm = new DialogVm()
			{
				Margin = new Thickness(0, 150, 0, 0),
				Width = 500,
				Height = 210,
				ShowHeader = true,
				Header = "Unsaved changes",
				CancelCommand = unsavedChangesVm.CancelDialogCommand,
				OkCommand = unsavedChangesVm.SaveDialogCommand,
				Content = unsavedChangesVm
			};

			InitializeSettings();
			SubscribeLocaleChange();
			ShowProgressSpinner();
		}

        private void InitializeSettings()
        {
            _subscription = _authService.LoginStatusStream
              .Subscribe(v =>
              {
                  // A true login status shows the spinner until settings arrive, and false hides
                  // both dialogs.
                  if (v)
                  {
                      ShowProgressSpinner();
                      return;
                  }
                  DoLogout();
              });

            _userSettingsService.UserSettingsStream.Subscribe(v =>
            {
                if (v != null)
                {
                    // Guards CanExecute while every page's Init runs, since those assignments
                    // raise PropertyChanged and requery the commands.
                    CanRaiseEvent = false;
                    SettingsVm.ForEach(vm => vm.Init(v));
                    CanRaiseEvent = true;
                    // The spinner is hidden only once the model carries remote settings; a model
                    // without them leaves it showing.
                    if (v.RemoteSettings != null)
                    {
                        HideProgressSpinner();
                        return;
                    }
                }
            });
        }

        private void V_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            (_dialogVm.OkCommand as DelegateCommand)?.RaiseCanExecuteChanged();
            (_dialogVm.CancelCommand as DelegateCommand<string>)?.RaiseCanExecuteChanged();
        }

        public override void Dispose()
		{
			this._subscription?.Dispose();
			SettingsVm.ForEach(v => v.PropertyChanged -= V_PropertyChanged);
			base.Dispose();
		}

		private void DoLogout()
		{
			this._dialogService?.HideDialog(_unsavedChangesDialogVm);
			this._dialogService?.HideDialog(_dialogVm);
		}

		private void _unsavedChangesVm_OnAction(object sender, UnsavedChangesVm.ActionType e)
		{
			// The action applies to the page that was open when the tab click came, which is
			// recorded in _previousTabIndex.
			var vm = this.SettingsVm[this._previousTabIndex];
			switch (e)
			{
				case UnsavedChangesVm.ActionType.Save:
					vm.Save(this._userSettingsService);
					this.SaveAllUserSettings();
					break;
				case UnsavedChangesVm.ActionType.DontSave:
					vm.Reset();
					break;
				default:
					// Any other action queues a restore of the previous tab at render priority.
					Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
					{
						this.SelectedTabIndex = this._previousTabIndex;
					}), DispatcherPriority.Render);
					break;
			}

			this._dialogService.HideDialog(this._unsavedChangesDialogVm);
		}

		public int SelectedTabIndex
		{
			get { return _selectedTabIndex; }
			set { SetProperty(ref _selectedTabIndex, value); }
		}

		public DelegateCommand<SettingsVmBase> TabClickedCommand
		{
			get { return _tabClickedCommand ?? (_tabClickedCommand = new DelegateCommand<SettingsVmBase>(ExecuteTabClickedCommand)); }
		}

		private void ExecuteTabClickedCommand(SettingsVmBase clickedTabVm)
		{
			_previousTabIndex = SelectedTabIndex;
			var index = SettingsVm.IndexOf(clickedTabVm);
			// A page that is not in the list is ignored.
			if (index == -1)
			{
				return;
			}
			// A dirty current page blocks the switch and opens the unsaved-changes dialog; the
			// clicked index is not kept, and the selection is then handled by
			// _unsavedChangesVm_OnAction.
			if (SettingsVm[SelectedTabIndex].IsDirtyVm())
			{
				_dialogService.ShowDialog(_unsavedChangesDialogVm);
				return;
			}

			// Otherwise the tab changes through the dispatcher at render priority instead of
			// immediately.
			Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
			{
				SelectedTabIndex = index;
			}), DispatcherPriority.Render);
		}

		public DelegateCommand ShowUserSettings
		{
			get { return _showUserSettings ?? (_showUserSettings = new DelegateCommand(ExecuteShowUserSettings)); }
		}

		private void ExecuteShowUserSettings()
		{
			// Always opens on the first page and makes this view model the dialog's content.
			SelectedTabIndex = 0;
			_dialogVm.Content = this;
			_dialogService.ShowDialog(_dialogVm);
		}

		public ICommand CloseDialogCommand => this._closeDialogCommand ?? (this._closeDialogCommand = new DelegateCommand<string>(ExecuteCommand, CanExecuteCloseCommand));

		private bool CanExecuteCloseCommand(string param)
		{
            // A parameter matching the DialogControl key, compared ignoring case, always enables
            // the command; otherwise loading must be finished and the open page must have unsaved
            // edits.
            if (!string.IsNullOrWhiteSpace(param) && string.Equals(param, Common.UI.Constants.ParameterKeys.DialogControl, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			return CanRaiseEvent && this.SettingsVm[this.SelectedTabIndex].IsDirtyVm() && this._userSettingsService != null;
		}

		private void ExecuteCommand(string param)
		{
            if (!string.IsNullOrWhiteSpace(param) && string.Equals(param, Common.UI.Constants.ParameterKeys.DialogControl, System.StringComparison.OrdinalIgnoreCase))
			{
				// Only that parameter closes the dialog, but every call cancels edits on all
				// pages, not just the open one.
				this._dialogService.HideDialog(_dialogVm);
			}
			this.SettingsVm.ForEach(v => v.Cancel());
		}
		
		public ICommand OkDialogCommand => this._okDialogCommand ?? (this._okDialogCommand = new DelegateCommand(ExecuteOkCommand, CanExecuteOkCommand));
		
		private bool CanExecuteOkCommand()
		{
			return CanRaiseEvent && this.SettingsVm[this.SelectedTabIndex].IsDirtyVm() && this._userSettingsService != null;
		}

		private void ExecuteOkCommand()
		{
			// Only the open page copies its values into the service's model, but SaveUserSettings
			// persists the whole model.
			SettingsVm[this.SelectedTabIndex].Save(_userSettingsService);
			SaveAllUserSettings();
            // Asks WPF's CommandManager to re-evaluate CanExecute for the bound commands after the
            // save.
            CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// async void: callers do not wait for the save, and any exception from it is logged.
		/// </summary>
		private async void SaveAllUserSettings()
		{
			try
			{
				if (_userSettingsService != null)
				{
					await this._userSettingsService.SaveUserSettings();
				}
			}
			catch (Exception e)
			{
				_loggerFactory.GetSystemLogger(Common.Modules.ShellModule).Error("Saving user settings failed...", e);
			}
		}
	}
}
