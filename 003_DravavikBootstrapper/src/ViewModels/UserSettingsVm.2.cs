/*
 * Settings dialog view model that shows the ordered settings tab view models inside one shared
 * dialog, and gates switching tabs, OK and Cancel on the current tab's dirty state. The
 * constructor builds the settings dialog and a second "unsaved changes" prompt. Its subscriptions
 * re-initialise every tab on each settings emission and close both dialogs on logout. Leaving a
 * dirty tab opens the prompt, and its answer saves, resets or restores the tab selection. OK saves
 * the current tab, then persists all settings through the settings service.
 */
using Prism.Commands;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Dravavik.Bootstrapper.ViewModels.UserSettings;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App.UserSettings;
using Dravavik.Common.UI;
using Dravavik.Common.UI.Contracts;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Bootstrapper.ViewModels;

public class UserSettingsVm : LocaleVm
{
    /// <summary>
    /// Sorted by Order; SelectedTabIndex and _previousTabIndex are indexes into this list.
    /// </summary>
    public List<SettingsVmBase> SettingsVm { get; set; }
    IDisposable subscription;
    IDialogService _dialogService;
    IUserSettingsService _userSettingsService;
    Common.UI.ViewModels.DialogVm _dialogVm;
    Common.UI.ViewModels.DialogVm _dialogVm2;
    /// <summary>
    /// The tab that was selected when a tab was last clicked; the prompt's answer acts on this tab.
    /// </summary>
    private int _previousTabIndex;

    /// <summary>
    /// Static, so it is shared by all instances. It is false while tabs are being initialised,
    /// which makes OK and Cancel unavailable during that time.
    /// </summary>
    static bool CanRaiseEvent { get; set; }

    public UserSettingsVm(IDialogService dialogService,
        IEnumerable<SettingsVmBase> settingsVms,
        IAuthService authService,
        IUserSettingsService userSettingsService)
    {
        SettingsVm = settingsVms.OrderBy(v => v.Order).ToList();
        // Any property change on a tab makes the dialog's OK and Cancel re-check CanExecute.
        SettingsVm.ForEach(v => v.PropertyChanged += V_PropertyChanged);
        _authService = authService;
        _userSettingsService = userSettingsService;
        _dialogService = dialogService;
        // Reading CloseDialogCommand and OkDialogCommand here creates them, so the dialog holds
        // the same instances that V_PropertyChanged refreshes. Content is set each time the dialog
        // is opened.
        _dialogVm = new DialogVm()
        {
            Margin = new Thickness(0, 100, 0, 0),
            Width = 800,
            Height = 600,
            ShowHeader = true,
            Header = "client_settings",
            CancelCommand = CloseDialogCommand,
            OkCommand = OkDialogCommand,
        };

        UnsavedChangesVm changesVm = new UnsavedChangesVm()
        {
            Content = $"Would you like to save changes you made in the screen ?",
        };

        // The prompt reports the user's choice through OnAction, handled by
        // _unsavedChangesVm_OnAction.
        changesVm.OnAction += _unsavedChangesVm_OnAction;
        _dialogVm2 = new DialogVm()
        {
            Margin = new Thickness(0, 150, 0, 0),
            Width = 500,
            Height = 210,
            ShowHeader = true,
            Header = "Unsaved changes",
            CancelCommand = changesVm.CancelDialogCommand,
            OkCommand = changesVm.SaveDialogCommand,
            Content = changesVm
        };

        InitializeSettings();
        SubscribeLocaleChange();
        // The spinner stays up until a settings value that includes RemoteSettings arrives.
        ShowProgressSpinner();

    }
    void InitializeSettings()
    {

        // A login shows the spinner again until fresh settings load; a logout closes the prompt
        // and the settings dialog.
        subscription = _authService.LoginStatusStream.Subscribe(v =>
        {
            if (v)
            {
                ShowProgressSpinner();
            }
            else
            {
                DoLogout();
            }
        });
        _userSettingsService.UserSettingsStream.Subscribe(v =>
        {
            if (v != null)
            {
                // Change notifications raised by Init re-query the commands while CanRaiseEvent is
                // false, so they do not enable OK or Cancel.
                CanRaiseEvent = false;
                SettingsVm.ForEach(vm => vm.Init(v));
                CanRaiseEvent = true;
                // Settings without RemoteSettings initialise the tabs but leave the spinner
                // showing.
                if (v.RemoteSettings != null)
                {
                    HideProgressSpinner();
                }
            }
        });
    }
    
    /// <summary>
    /// OkCommand is a DelegateCommand and CancelCommand a DelegateCommand&lt;string&gt;, so each
    /// cast matches its command; any other type is skipped through the null check.
    /// </summary>
    private void V_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        ((_dialogVm.OkCommand as DelegateCommand)as DelegateCommandBase)?.RaiseCanExecuteChanged();
        ((_dialogVm.CancelCommand as DelegateCommand<string>)as DelegateCommandBase)?.RaiseCanExecuteChanged();
    }

    public override void Dispose()
    {
        subscription?.Dispose();
        SettingsVm.ForEach(v => v.PropertyChanged -= V_PropertyChanged);
        base.Dispose();
    }

    void DoLogout()
    {
        _dialogService?.HideDialog(_dialogVm2);
        _dialogService?.HideDialog(_dialogVm);
    }

    /// <summary>
    /// Accept saves the tab that was active and persists all settings; Cancel resets that tab; any
    /// other action puts the selection back on it, deferred to Render priority. The prompt is
    /// hidden in every case.
    /// </summary>
    private void _unsavedChangesVm_OnAction(object sender, UnsavedChangesVm.ActionType e)
    {
        SettingsVmBase _currentTabVm = SettingsVm[_previousTabIndex];
        switch (e)
        {
            case UnsavedChangesVm.ActionType.Accept:
                _currentTabVm.Save(_userSettingsService);
                SaveAllUserSettings();
                break;
            case UnsavedChangesVm.ActionType.Cancel:
                _currentTabVm.Reset();
                break;
            default:
                Dispatcher.CurrentDispatcher.BeginInvoke(() => SelectedTabIndex = _previousTabIndex, DispatcherPriority.Render);
                break;
        }

        _dialogService.HideDialog(_dialogVm2);
    }
    private int selectedTabIndex = 0;
    public int SelectedTabIndex
    {
        get => selectedTabIndex;
        set
        {
            SetProperty(ref selectedTabIndex, value);
        }
    }
    private DelegateCommand<SettingsVmBase> _tabClickedCommand;
    public DelegateCommand<SettingsVmBase> TabClickedCommand => _tabClickedCommand ??= new DelegateCommand<SettingsVmBase>(ExecuteTabClickedCommand);

    /// <summary>
    /// Example: tab 0 is dirty and tab 2 is clicked, so _previousTabIndex becomes 0 and the prompt
    /// opens with the selection still on 0. A clean tab switches at once through the dispatcher. A
    /// tab not in the list is ignored.
    /// </summary>
    private void ExecuteTabClickedCommand(SettingsVmBase clickedTabVm)
    {
        _previousTabIndex = SelectedTabIndex;
        var index = SettingsVm.IndexOf(clickedTabVm);
        if (index == -1)
        {
            return;
        }

        if (SettingsVm[SelectedTabIndex].IsDirty)
        {
            _dialogService.ShowDialog(_dialogVm2);
        }
        else
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(() => SelectedTabIndex = index, DispatcherPriority.Render);
        }
    }

    private DelegateCommand _showUserSettings;
    public DelegateCommand ShowUserSettings => _showUserSettings ??= new DelegateCommand(ExecuteShowUserSettings);

    private void ExecuteShowUserSettings()
    {
        // The dialog always opens on the first tab.
        SelectedTabIndex = 0;
        _dialogVm.Content = this;
        _dialogService.ShowDialog(_dialogVm);
    }
    ICommand _closeDialogCommand;
    public ICommand CloseDialogCommand => _closeDialogCommand ??= new DelegateCommand<string>(ExecuteCommand, CanExecuteCloseCommand);
    /// <summary>
    /// The DialogControl parameter, in any letter case, is always allowed. Otherwise closing needs
    /// initialisation to be finished and the current tab to be dirty.
    /// </summary>
    bool CanExecuteCloseCommand(string param)
    {
        if (!string.IsNullOrWhiteSpace(param)
            && string.Equals(param, Constants.ParameterKeys.DialogControl, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }
        return CanRaiseEvent && SettingsVm[SelectedTabIndex].IsDirty && _userSettingsService != null;
    }
    /// <summary>
    /// Only the DialogControl parameter hides the dialog; every call cancels the pending edits on
    /// all tabs.
    /// </summary>
    void ExecuteCommand(string param)
    {
        if (!string.IsNullOrWhiteSpace(param) && string.Equals(param, Constants.ParameterKeys.DialogControl, StringComparison.OrdinalIgnoreCase))
        {
            _dialogService.HideDialog(_dialogVm);
        }
        SettingsVm.ForEach(v => v.Cancel());
    }
    ICommand _okDialogCommand;
    public ICommand OkDialogCommand => _okDialogCommand ??= new DelegateCommand(ExecuteOkCommand, CanExecuteOkCommand);
    bool CanExecuteOkCommand()
    {
        return CanRaiseEvent && SettingsVm[SelectedTabIndex].IsDirty && _userSettingsService != null;
    }
    void ExecuteOkCommand()
    {
        // Only the selected tab is saved into the service before all settings are persisted.
        SettingsVm[SelectedTabIndex].Save(_userSettingsService);
        SaveAllUserSettings();
    }
    /// <summary>
    /// async void: callers return before the save finishes.
    /// </summary>
    async void SaveAllUserSettings()
    {
        await _userSettingsService?.SaveUserSettings();
    }
}
