/*
 * Holds the editable detail form for the gateway rows selected in a list. Loading exactly one row
 * copies its NVR endpoint, credentials and linked nucleus device into bindable properties. Other
 * selections only record the rows and reset change tracking. After a single-row load,
 * RegisterProps snapshots Port, Secured and the two credential toggles, so later edits are
 * compared against the loaded state. GetGatewayModel turns the form back into a GatewayModel for
 * saving, and Reload restores the form from the rows kept in SelectedItems; status text is pushed
 * in from outside through UpdateStatus and UpdateDeviceStatus.
 */
using System;
using System.Collections.Generic;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.ValnebexNetGateway;

public class GatewayDetailVm : ChangeNotifier
{
    #region Private members

    private bool _areMultipleSelected;
    private bool _changeCredential;
    private bool _changeCredentialNucleus;
    private Device _device;
    private string _ipAddress;
    private string _nucleusGroup;
    private string _nucleusIp;

    private string _nucleusOldPassword;
    private string _nucleusPassword;
    private string _nucleusStatus;
    private string _nucleusUserName;

    private Nvr _nvr;
    /// <summary>
    /// Holds the password as it came from the loaded record. GetGatewayModel sends it back
    /// unchanged when ChangeCredential is off, and a non-null value here is what makes credentials
    /// be sent at all in that case.
    /// </summary>
    private string _oldPassword;
    private string _password;
    private int _port;
    private bool _secured;
    private string _status;
    private string _userName;

    #endregion

    #region Public properties

    public bool AreMultipleSelected
    {
        get => _areMultipleSelected;
        set => SetProperty(ref _areMultipleSelected, value);
    }

    public System.Windows.Input.ICommand CancelCommand { get; set; }

    public bool ChangeCredential
    {
        get => _changeCredential;
        set => SetProperty(ref _changeCredential, value, () =>
        {
            // Turning credential editing off reverts the edits: the user name goes back to the
            // loaded NVR's, and the typed password is cleared.
            if (!_changeCredential)
            {
                UserName = _nvr?.Credentials?.Username;
                Password = string.Empty;
            }
        });
    }

    public bool ChangeCredentialNucleus
    {
        get => _changeCredentialNucleus;
        set => SetProperty(ref _changeCredentialNucleus, value);
    }

    public string IpAddress
    {
        get => _ipAddress;
        set => SetProperty(ref _ipAddress, value);
    }

    public string NucleusGroup
    {
        get => _nucleusGroup;
        set => SetProperty(ref _nucleusGroup, value);
    }

    public string NucleusIp
    {
        get => _nucleusIp;
        set => SetProperty(ref _nucleusIp, value);
    }

    public string NucleusOldPassword
    {
        get => _nucleusOldPassword;
        set => SetProperty(ref _nucleusOldPassword, value);
    }

    public string NucleusPassword
    {
        get => _nucleusPassword;
        set => SetProperty(ref _nucleusPassword, value);
    }

    public string NucleusStatus
    {
        get => _nucleusStatus;
        set => SetProperty(ref _nucleusStatus, value);
    }

    public string NucleusUserName
    {
        get => _nucleusUserName;
        set => SetProperty(ref _nucleusUserName, value);
    }

    public string OldPassword
    {
        get => _oldPassword;
        set => SetProperty(ref _oldPassword, value);
    }

    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    public int Port
    {
        get => _port;
        set => SetProperty(ref _port, value);
    }

    public System.Windows.Input.ICommand RemoteSettingCommand { get; set; }

    public System.Windows.Input.ICommand SaveCommand { get; set; }

    public bool Secured
    {
        get => _secured;
        set => SetProperty(ref _secured, value);
    }

    public string Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    public string UserName
    {
        get => _userName;
        set => SetProperty(ref _userName, value);
    }

    /// <summary>
    /// Holds the rows passed to the last non-null Load(array); Reload replays them.
    /// </summary>
    internal List<GatewayItemVm> SelectedItems { get; private set; } = new();

    #endregion

    #region Internal methods

    /// <summary>
    /// Credentials are included when editing is on or a password was loaded, and are null
    /// otherwise. With editing on, the password becomes a Basic value: UserName "admin" and
    /// Password "pw" give "Basic YWRtaW46cHc=". With editing off, OldPassword is passed through as
    /// stored. Id is read from _nvr, so a single-row Load must have run first.
    /// </summary>
    internal GatewayModel GetGatewayModel()
    {
        var model = new GatewayModel
        {
            Credentials = ChangeCredential || _oldPassword != null
                ? new Dravavik.Common.Models.Credentials
                {
                    Username = UserName,
                    Password = ChangeCredential ? "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{UserName}:{Password}")) : OldPassword
                }
                : null,
            EndPoint = new Dravavik.Common.Models.EndPoint
            {
                Host = IpAddress,
                Port = Port,
                Secured = Secured
            },
            Id = _nvr.Id
        };

        return model;
    }

    internal void Load(GatewayItemVm[] gatewayItemVms)
    {
        // A null array leaves every property and SelectedItems as they were.
        if (gatewayItemVms == null)
        {
            return;
        }

        SelectedItems = new List<GatewayItemVm>(gatewayItemVms);
        AreMultipleSelected = gatewayItemVms.Length > 1;
        // Only exactly one row fills the form. An empty array (AreMultipleSelected false) and two
        // or more rows both just reset change tracking and keep the previous field values.
        if (gatewayItemVms.Length == 1)
        {
            Load(gatewayItemVms[0]);
        }
        else
        {
            ResetChangeStatus();
        }
    }

    internal void Load(GatewayItemVm gatewayItemVm)
    {
        _nvr = gatewayItemVm.Nvr;
        _device = gatewayItemVm.Device;

        // _nvr.EndPoint and _nvr.Credentials are read directly and must be non-null. The device
        // side uses null-conditional reads because a gateway may have no linked device.
        IpAddress = _nvr.EndPoint.Host;
        Port = _nvr.EndPoint.Port;
        Secured = _nvr.EndPoint.Secured;

        UserName = _nvr.Credentials.Username;
        OldPassword = _nvr.Credentials.Password;
        Password = string.Empty;

        NucleusIp = _device?.EndPoint?.Host;
        NucleusGroup = _device?.Group;
        NucleusUserName = _device?.Credentials?.Username;
        NucleusOldPassword = _device?.Credentials?.Password;

        Status = gatewayItemVm.Status;
        NucleusStatus = gatewayItemVm.NucleusStatus;

        // Both toggles are set to false before RegisterProps, so the captured baseline is the
        // not-editing state.
        ChangeCredential = false;
        ChangeCredentialNucleus = false;

        // ClearRegistries runs before RegisterProps, so the registrations made next are based on
        // this row.
        ClearRegistries();
        RegisterProps();
    }

    internal void Reload()
    {
        // With a single selection, this re-reads the row's Nvr and Device, discarding unsaved
        // edits. With several rows there is no form content to restore.
        if (!AreMultipleSelected)
        {
            Load(SelectedItems.ToArray());
        }
        else
        {
            ResetChangeStatus();
        }
    }

    internal void UpdateDeviceStatus(string nucleusStatus)
    {
        NucleusStatus = nucleusStatus;
    }

    internal void UpdateStatus(string status)
    {
        Status = status;
    }

    #endregion

    #region Private methods

    private void RegisterProps()
    {
        // Each value is captured in a local at registration time, so each lambda compares the live
        // property against the loaded value. For example, Port loaded as 80 and edited to 8080
        // makes the Port check true, and editing it back to 80 makes the check false again.
        var portChangeVal = Port;
        RegisterProp(nameof(Port), () => Port != portChangeVal);
        var securedChangeVal = Secured;
        RegisterProp(nameof(Secured), () => Secured != securedChangeVal);
        var changeCreds = ChangeCredential;
        RegisterProp(nameof(ChangeCredential), () => ChangeCredential != changeCreds);
        var changeCredentialNucleus = ChangeCredentialNucleus;
        RegisterProp(nameof(ChangeCredentialNucleus), () => ChangeCredentialNucleus != changeCredentialNucleus);

        // Runs after all registrations, so the form starts out not dirty right after a load.
        SetDirty(false);
    }

    #endregion
}
