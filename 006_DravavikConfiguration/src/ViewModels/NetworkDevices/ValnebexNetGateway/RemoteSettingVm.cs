/*
 * Edits the login of an existing gateway. Init binds the gateway id and current user name, the
 * user types a new password twice, and Save sends Basic-encoded credentials to
 * IGatewayService.UpdateGatewayCredential. The Password and ConfirmPassword setters keep the two
 * error flags in step with the input. SaveCommand is enabled only for a non-blank password that
 * matches its confirmation, and CancelCommand, supplied from outside, closes the dialog after a
 * successful save.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.ValnebexNetGateway;

public class RemoteSettingVm : LocaleVm
{
    #region Private members

    private IGatewayService _gatewayService;
    private bool _changeCredentials;
    private string _confirmPassword;
    private Guid _gatewayId;
    private string _password;
    private ICommand _saveCommand;
    private bool _showEmptyPasswordError;
    private bool _showPasswordMismatchError;
    private string _userName;

    #endregion

    #region Constructor

    public RemoteSettingVm(IGatewayService gatewayService)
    {
        _gatewayService = gatewayService;
    }

    #endregion

    #region Public properties

    public ICommand CancelCommand { get; set; }

    public bool ChangeCredentials
    {
        get => _changeCredentials;
        set => SetProperty(ref _changeCredentials, value);
    }

    public string ConfirmPassword
    {
        get => _confirmPassword;
        set
        {
            SetProperty(ref _confirmPassword, value, () =>
            {
                // The mismatch flag stays off while the password is blank, so a blank password
                // shows only the empty-password error. For example, "abc" against "ab" turns the
                // flag on.
                ShowPasswordMismatchError = !string.IsNullOrWhiteSpace(_password) && _password != ConfirmPassword;
            });
        }
    }

    public string Password
    {
        get => _password;
        set
        {
            SetProperty(ref _password, value, () =>
            {
                // Both flags are recomputed here because a new password can create or clear a
                // mismatch with a confirmation that was already typed.
                ShowEmptyPasswordError = string.IsNullOrWhiteSpace(_password);
                ShowPasswordMismatchError = !string.IsNullOrWhiteSpace(_password) && _password != ConfirmPassword;
            });
        }
    }

    /// <summary>
    /// ObservesProperty re-evaluates the condition when either field changes, and a whitespace-only
    /// password keeps Save disabled.
    /// </summary>
    public ICommand SaveCommand => _saveCommand ??= new DelegateCommand(ExecuteSaveCommand, 
        () => !string.IsNullOrWhiteSpace(Password) && Password == ConfirmPassword)
                        .ObservesProperty(() => Password)
                        .ObservesProperty(() => ConfirmPassword);

    public bool ShowEmptyPasswordError
    {
        get => _showEmptyPasswordError;
        set => SetProperty(ref _showEmptyPasswordError, value);
    }

    public bool ShowPasswordMismatchError
    {
        get => _showPasswordMismatchError;
        set => SetProperty(ref _showPasswordMismatchError, value);
    }

    public string UserName
    {
        get => _userName;
        set => SetProperty(ref _userName, value);
    }

    #endregion

    #region Internal methods

    /// <summary>
    /// Reset must run first, because it blanks UserName. The name is then set through the
    /// property.
    /// </summary>
    public void Init(Guid serverId, string username)
    {
        // The gateway id set here is the one that ExecuteSaveCommand updates.
        Reset();
        _gatewayId = serverId;
        UserName = username;
    }
    /// <summary>
    /// Also turns ChangeCredentials off and blanks both password fields, which leaves SaveCommand
    /// disabled.
    /// </summary>
    public void Reset()
    {
        UserName = string.Empty;
        Password = string.Empty;
        ConfirmPassword = string.Empty;
        ChangeCredentials = false;
    }

    #endregion

    #region Private methods

    private async void ExecuteSaveCommand()
    {
        try
        {
            // Encoded as "Basic " plus the Base64 of "user:password", the same form the other
            // gateway dialogs send.
            var credentials = new Dravavik.Common.Models.Credentials()
            {
                Username = UserName,
                Password = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{UserName}:{Password}"))
            };

            var gatewayCred = new GatewayDeviceCred { Credentials = credentials };

            var res = await _gatewayService.UpdateGatewayCredential(_gatewayId, gatewayCred);
            // Only a true result closes the dialog. A false result or a caught exception leaves it
            // open with the values as entered.
            if (res)
            {
                CancelCommand?.Execute(null);
            }
        }
        catch (Exception)
        {
        }
    }

    #endregion
}
