/*
 * Collects a new user name and password for a gateway and sends them through the gateway service.
 * Init must receive the gateway id before saving. The save command stays disabled until the
 * password is non-blank and matches its confirmation. After a successful update it runs the
 * externally set CancelCommand; on failure it leaves things as they are.
 */
using Prism.Commands;
using Prism.Mvvm;

using System;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows.Input;

using Dravavik.Common.Models;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.ValnebexNetGateway;
public class RemoteSetttingVm : BindableBase
{
    #region Variables

    private IGatewayService _gatewayService;

    private string _password;
    private string _userName;

    private bool _changeCredentials;
    private string _confirmPassword;

    private ICommand _saveCommand;
    private Guid _gatewayId;
    #endregion

    #region Constructor
    public RemoteSetttingVm(IGatewayService gatewayService)
    {
        _gatewayService = gatewayService;
    }
    public void Init(Guid serverId)
    {
        _gatewayId = serverId;
    }
    #endregion

    #region Properties
    public bool ChangeCredentials
    {
        get => _changeCredentials;
        set => SetProperty(ref _changeCredentials, value);
    }

    public string UserName
    {
        get => _userName;
        set
        {
            SetProperty(ref _userName, value);
        }
    }

    public string Password
    {
        get => _password;
        set
        {
            SetProperty(ref _password, value);
        }
    }

    public string ConfirmPassword
    {
        get => _confirmPassword;
        set
        {
            SetProperty(ref _confirmPassword, value);

        }
    }

    public ICommand CancelCommand { get; set; }
    /// <summary>
    /// The command is built once, and ObservesProperty makes it re-check CanExecute whenever
    /// Password or ConfirmPassword raise change notifications.
    /// </summary>
    public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(ExecuteSaveCommand, () => !string.IsNullOrWhiteSpace(Password) && Password == ConfirmPassword).ObservesProperty(() => Password).ObservesProperty(() => ConfirmPassword));
    #endregion


    #region Methods

    private async void ExecuteSaveCommand()
    {

        // The Password field carries an HTTP Basic header value: user "a" with password "b" gives
        // "a:b", sent as "Basic YTpi". A null UserName joins as empty text.
        var credentials = new Credentials
        {
            Username = UserName,
            Password = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password))
        };

        bool output;
        try
        {
            output = await _gatewayService.UpdateGatewayCredential(_gatewayId, new Models.GatewayDeviceCred { Credentials = credentials });
        }
        catch (Exception)
        {
            output = false;
        }

        if (output)
        {
            CancelCommand?.Execute(null);
        }
    }

    #endregion
}
