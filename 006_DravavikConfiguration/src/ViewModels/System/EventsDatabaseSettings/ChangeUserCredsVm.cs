/*
 * Drives a form for changing the event database's user credentials: the current user name and
 * password, a new user name, and a new password entered twice. LoadModel resets every field and
 * snapshots them through RegisterProp for dirty tracking. Each field setter clears
 * TestConnectionStatus and reruns ValidateSettings. Validation flags an error until the new
 * password is valid and confirmed and a connection test has passed. Test and save both send
 * GetModel's request to IEventsDbSettingsService, and two dialogs report the outcomes. Closing a
 * successful save result runs the parent's cancel command.
 */
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.Extensions;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.SystemSettings.EventsDatabaseSettings;

public class ChangeUserCredsVm : ChangeNotifier
{
    private readonly IEventsDbSettingsService _eventDbService;
    private readonly DialogVm _errorDlgVm;
    private readonly DialogVm _saveResultDlgVm;
    private ErrorModel? _saveError;
    private bool _passwordsMatch;
    private readonly ICommand _parentCancelCommand;
    private readonly IAuditLogger _auditLogger;

    /// <summary>
    /// Updated only through ComparePasswords, which runs from CnfNewPassword's setter, not when
    /// NewPassword changes.
    /// </summary>
    public bool PasswordsMatch
    {
        get => _passwordsMatch;
        set => SetProperty(ref _passwordsMatch, value);
    }

    public ChangeUserCredsVm(IEventsDbSettingsService eventDbService, ICommand cancelCommand)
    {
        _auditLogger = _loggerFactory.GetAuditLogger(LoggerCategory.ConfigLogger);
        _eventDbService = eventDbService;
        _parentCancelCommand = cancelCommand;
        TrackErrors = true;
        PasswordsMatch = false;
        _errorDlgVm = new DialogVm()
        {
            Margin = new System.Windows.Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 250,
            ShowHeader = true,
            ShowActionButtons = false,
            OkCommand = new DelegateCommand(() =>
            {
                HideDialog(_errorDlgVm);
                // The test sets TestConnectionStatus without validating, so the error state
                // catches up here when the result dialog closes.
                ValidateSettings();
            })
        };
        _errorDlgVm.CancelCommand = _errorDlgVm.OkCommand;

        _saveResultDlgVm = new DialogVm()
        {
            Margin = new System.Windows.Thickness(0, 200, 0, 0),
            Width = 400,
            Height = 200,
            ShowHeader = true,
            ShowCancelButton = false,
            OkCommand = new DelegateCommand(() =>
            {
                HideDialog(_saveResultDlgVm);
                // After a failed save the form stays open. After a successful one the parent's
                // cancel command closes it.
                if (_saveError == null)
                {
                    _parentCancelCommand.Execute(null);
                }
            })
        };
        _saveResultDlgVm.CancelCommand = _saveResultDlgVm.OkCommand;
    }

    internal void LoadModel()
    {
        ClearRegistries();
        // Snapshots and dirty state are cleared first, so the field resets below are not counted
        // as edits.
        ResetChangeStatus();
        _saveError = null;
        CurrentUserName = "";
        CurrentPassword = "";
        NewUserName = "";
        NewPassword = "";
        // With both password fields now "", ComparePasswords sets PasswordsMatch to true while
        // IsInvalidPassword stays true.
        CnfNewPassword = "";
        IsInvalidPassword = true;
        TestConnectionStatus = false;
        RegisterProp();
    }

    /// <summary>
    /// Each predicate compares a field with its value at LoadModel time. The two new-password
    /// fields count as changed only while they are equal, so a half-typed confirmation does not
    /// make the form dirty. Example: "abcdefgh" with confirmation "abc" counts as neither changed;
    /// the confirmation "abcdefgh" counts as both changed.
    /// </summary>
    private void RegisterProp()
    {
        string uName = CurrentUserName;
        RegisterProp(nameof(CurrentUserName), () => CurrentUserName != uName);
        string pass = CurrentPassword;
        RegisterProp(nameof(CurrentPassword), () => CurrentPassword != pass);
        string newUser = NewUserName;
        RegisterProp(nameof(NewUserName), () =>  NewUserName != newUser);
        string newPass = NewPassword;
        RegisterProp(nameof(NewPassword), () =>  NewPassword != newPass && NewPassword == CnfNewPassword);
        string cnfNewPass = CnfNewPassword;
        RegisterProp(nameof(CnfNewPassword), () =>  CnfNewPassword != cnfNewPass && NewPassword == CnfNewPassword);
    }

    #region DB user credentials layer

    public string? AutoArchiveInfo { get; set; }

    private string _currentUserName;

    public string CurrentUserName
    {
        get => _currentUserName;
        set
        {
            SetProperty(ref _currentUserName, value);
            // The test result is reset on every assignment, even one with unchanged text.
            TestConnectionStatus = false;
            ValidateSettings();
        }
    }

    private string _currentPassword;

    public string CurrentPassword
    {
        get => _currentPassword;
        set
        {
            SetProperty(ref _currentPassword, value);
            TestConnectionStatus = false;
            ValidateSettings();
        }
    }

    private string _newUserName;

    public string NewUserName
    {
        get => _newUserName;
        set
        {
            SetProperty(ref _newUserName, value);
            TestConnectionStatus = false;
            ValidateSettings();
        }
    }

    private string _newPassword;

    public string NewPassword
    {
        get => _newPassword;
        set
        {
            SetProperty(ref _newPassword, value);
            TestConnectionStatus = false;
            // The password is invalid when it is blank or whitespace, shorter than 8 characters,
            // or different from the confirmation. For example, "Passw0rd" confirmed as "Passw0rd"
            // is valid, and "Pass1" fails the length rule. The null check comes before Length is
            // read.
            IsInvalidPassword = _newPassword == null || string.IsNullOrWhiteSpace(_newPassword) || _newPassword.Length < 8 || _newPassword != _cnfNewPassword;
            ValidateSettings();
        }
    }

    private string _cnfNewPassword;

    public string CnfNewPassword
    {
        get => _cnfNewPassword;
        set
        {
            SetProperty(ref _cnfNewPassword, value);
            TestConnectionStatus = false;
            // The same rule is recomputed here, so editing either password field updates the flag.
            IsInvalidPassword = _newPassword == null || string.IsNullOrWhiteSpace(_newPassword) || _newPassword.Length < 8 || _newPassword != _cnfNewPassword;
            ValidateSettings();
            // This is the only call site of ComparePasswords.
            ComparePasswords();
        }
    }

    private bool _isInvalidPassword = true;

    public bool IsInvalidPassword
    {
        get => _isInvalidPassword;
        set
        {
            // Revalidates because ValidateSettings reads IsInvalidPassword.
            SetProperty(ref _isInvalidPassword, value);
            ValidateSettings();
        }
    }

    private bool _showGlobalSpinner;

    public bool ShowGlobalSpinner
    {
        get => _showGlobalSpinner;
        set => SetProperty(ref _showGlobalSpinner, value);
    }

    /// <summary>
    /// Written only by ExecuteTestConnection, with no change notification.
    /// </summary>
    public bool TestConnectionStatus { get; private set; }
    #endregion

    #region Cancel Command

    private ICommand _cancelCommand;

    public ICommand CancelCommand
    {
        get
        {
            // Created once and cached, and enabled only while IsDirty.
            return _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancelSettings, () => IsDirty).ObservesProperty(() => IsDirty));
        }
    }

    private void ExecuteCancelSettings()
    {
        if (IsDirty)
        {
            _parentCancelCommand.Execute(null);
        }
    }

    #endregion

    #region Save Command
    private ICommand _saveCommand;

    public ICommand SaveCommand
    {
        get
        {
            // Requires unsaved changes and no validation error. It is re-queried on IsDirty and
            // HasError notifications.
            return _saveCommand ?? (_saveCommand = new DelegateCommand(ExecuteSaveSettings, () => IsDirty && (!TrackErrors || !HasError) ).ObservesProperty(() => IsDirty).ObservesProperty(()=> HasError));
        }
    }

    /// <summary>
    /// The audit entry comes first. The spinner covers the ChangeDbUserCredentials call. A null
    /// ErrorModel selects the success message and lets the dialog's OK leave the form.
    /// </summary>
    private async void ExecuteSaveSettings()
    {
        if (IsDirty)
        {
            await AuditOnSave();
            ShowGlobalSpinner = true;
            var requestModel = GetModel();
            _saveError = await _eventDbService.ChangeDbUserCredentials(requestModel);

            ShowGlobalSpinner = false;

            _saveResultDlgVm.Header = "event_database";
            _saveResultDlgVm.Content = new AlertVm()
            {
                IsCancelVisible = false,
                Content = _localeService.GetLocaleString((_saveError == null) ? "db_user_credential_changed_success" : "db_user_credential_changed_failed"),
            };

            ShowDialog(_saveResultDlgVm);
        }
    }

    private async Task AuditOnSave()
    {
        await _auditLogger.Log("ConfigEventsDatabase", "Modification", "Update", "EventDatabase:Usercreds modification attempted");
    }
    #endregion

    #region TestConnection Command

    public DelegateCommand? _testConnectionCommand;

    public DelegateCommand TestConnectionCommand
    {
        get
        {
            return _testConnectionCommand ?? new DelegateCommand(ExecuteTestConnection, CanExecuteTestConnection)
                .ObservesProperty(() => CurrentUserName)
                .ObservesProperty(() => CurrentPassword)
                .ObservesProperty(() => NewUserName)
                .ObservesProperty(() => NewPassword)
                .ObservesProperty(() => CnfNewPassword)
                .ObservesProperty(() => IsInvalidPassword);
        }
    }

    /// <summary>
    /// Enabled when any field is non-blank and the new password is valid. Validity already needs a
    /// non-blank new password equal to its confirmation, so "abcdefgh" in both password fields with
    /// blank current credentials is enough.
    /// </summary>
    private bool CanExecuteTestConnection()
    {
        return (!string.IsNullOrWhiteSpace(CurrentUserName) || !string.IsNullOrWhiteSpace(CurrentPassword) ||
               !string.IsNullOrWhiteSpace(NewUserName) || !string.IsNullOrWhiteSpace(NewPassword) || 
               !string.IsNullOrWhiteSpace(CnfNewPassword)) && !IsInvalidPassword;
    }

    /// <summary>
    /// Sends GetModel's request to CheckExistingDbConnection. The dialog header carries the error
    /// prefix only on failure, and OK hides the dialog and revalidates.
    /// </summary>
    private async void ExecuteTestConnection()
    {
        var requestModel = GetModel();
        ShowGlobalSpinner = true;
        TestConnectionStatus = await _eventDbService.CheckExistingDbConnection(requestModel);
        ShowGlobalSpinner = false;
        var confirmHeader = (TestConnectionStatus ? "" :
                    _localeService.GetLocaleString("error_request_confirm_header").Replace("###SECTIONNAME###", "")) + "Event Database";
        _errorDlgVm.Header = confirmHeader;
        _errorDlgVm.Content = new AlertErrorVm()
        {
            ShowErrorTriangle = !TestConnectionStatus,
            Content = _localeService.GetLocaleString((TestConnectionStatus) ? "db_test_connection_success" : "db_test_connection_failed"),
            OkCommand = _errorDlgVm.OkCommand
        };

        ShowDialog(_errorDlgVm);
    }
    #endregion

    /// <summary>
    /// The confirmation is not sent. It is only compared locally.
    /// </summary>
    internal EventDbCheckConnectionModel GetModel()
    {
        var request = new EventDbCheckConnectionModel()
        {
            CurrentUserName = CurrentUserName,
            CurrentPassword = CurrentPassword,
            NewUserName = NewUserName,
            NewPassword = NewPassword,
        };

        return request;
    }

    private void ValidateSettings()
    {
        // No error is flagged while IsHidden. Otherwise validation needs a valid new password, a
        // passed test, a non-blank current user name and password, and a non-blank, matching new
        // password and confirmation. NewUserName is not required.
        SetError(!IsHidden && (IsInvalidPassword || !TestConnectionStatus || string.IsNullOrWhiteSpace(CurrentUserName) || string.IsNullOrWhiteSpace(CurrentPassword) ||
                               string.IsNullOrWhiteSpace(NewPassword)|| string.IsNullOrWhiteSpace(CnfNewPassword) || NewPassword != CnfNewPassword));
    }

    private void ComparePasswords()
    {
        // A match between two empty fields also sets this to true.
        PasswordsMatch = NewPassword == CnfNewPassword;
    }
}
