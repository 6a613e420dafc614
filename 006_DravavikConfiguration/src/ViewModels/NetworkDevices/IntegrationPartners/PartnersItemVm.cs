/*
 * View model for one integration partner in the configuration UI. Load copies an ExternalPartner
 * into editable properties, computes the event URL for Facial Recognition partners, fills the
 * grouped list of linked resources and snapshots the loaded values for change tracking. Save
 * writes the edited values back into the same ExternalPartner and sends it to the partner service,
 * restoring the old values when the service reports an error. The remaining commands open the
 * resource-selection dialog, refresh user information, and build navigation parameters for the
 * partner device, its linked resources or its external event listener. Load must run before most
 * members, because their getters dereference the loaded partner.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.ViewModels.Common;
using Dravavik.Configuration.ViewModels.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices;
using Dravavik.Common.Extensions;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.IntegrationPartners;

internal class PartnersItemVm : ChangeNotifier, INavigationalItem
{
    /// <summary>
    /// Holds the partner that Load was given. Save edits this object in place, and Cancel reloads
    /// from it. Before Load it is null, so IsLprPartner, PartnerName and similar getters would
    /// throw.
    /// </summary>
    private ExternalPartner _externalPartner;

    private readonly IPartnerService _partnerService;
    /// <summary>
    /// The three dialogs are built once in the constructor and reused. The error dialog's AlertVm
    /// text is overwritten before each display.
    /// </summary>
    private readonly DialogVm _partnerResourcesDialog;
    private readonly PartnerResourcesVm _partnerResourcesVm;
    private readonly DialogVm _msgDialog;
    private readonly DialogVm _errorMsgDialog;
    private INavigationService _navigationService;
    private readonly IAppConfigService _appConfigService;
    private readonly IResourceService _resourceService;

    public Guid Id { get; set; }

    public DelegateCommand<INavigationalItem> RemoveItemCommand { get; set; }

    public DelegateCommand<INavigationalItem> RemoveItemMouseHoverCommand { get; set; }

    private ObservableCollection<LinkedResourceVm> _linkedResources = new ObservableCollection<LinkedResourceVm>();

    private ListCollectionView _linkedResCollectionview;
    public ListCollectionView LinkedResCollectionview
    {
        get => _linkedResCollectionview;
        set
        {
            SetProperty(ref _linkedResCollectionview, value);
        }
    }

    /// <summary>
    /// The initializers read DialogCancelCommand, CloseMasgDialog and CloseErrMasgDialog. Those
    /// properties create their commands lazily, so the dialogs receive non-null commands even
    /// during construction.
    /// </summary>
    public PartnersItemVm(IPartnerService partnerService, INavigationService navigationService, IAppConfigService appConfigService, IResourceService resourceService)
    {
        _partnerService = partnerService;
        _resourceService = resourceService;
        _partnerResourcesVm = new PartnerResourcesVm(partnerService, resourceService);
        _navigationService = navigationService;
        _appConfigService = appConfigService;

        _partnerResourcesDialog = new DialogVm()
        {
            Margin = new Thickness(0, 100, 0, 0),
            Width = 450,
            Height = 600,
            ShowHeader = true,
            Header = "Edit Device",
            CancelCommand = DialogCancelCommand,
            ShowActionButtons = false,
            ShowCancelButton = false,
            Content = _partnerResourcesVm,
        };

        // The resource view model cancels through the same command as the dialog header, so both
        // paths hide the dialog and reload its resources.
        _partnerResourcesVm.CancelCommand = DialogCancelCommand;
        _msgDialog = new DialogVm()
        {
            Margin = new Thickness(0, 100, 0, 0),
            Width = 350,
            Height = 200,
            ShowHeader = true,
            Header = "Integration Partner",
            OkCommand = CloseMasgDialog,
            CancelCommand = CloseMasgDialog,
            Content = new AlertVm()
            {
                IsCancelVisible = false,
                Content = "User Information Refreshed Successfully"
            }
        };
        _errorMsgDialog = new DialogVm()
        {
            Margin = new Thickness(0, 100, 0, 0),
            Width = 450,
            Height = 200,
            ShowHeader = true,
            Header = _localeService.GetLocaleString("integration_partner_error"),
            OkCommand = CloseErrMasgDialog,
            CancelCommand = CloseErrMasgDialog,
            ShowCancelButton = false,
            Content = new AlertVm()
            {
                IsCancelVisible = false,
                ShowWarningIcon = true,
                Content = _localeService.GetLocaleString("integration_partner_errordescription")
            }
        };
        // The view wraps the current LinkedResources instance. LoadLinkedResources clears and
        // refills that instance in place rather than assigning a new one.
        LinkedResCollectionview = new ListCollectionView(LinkedResources);
        // Groups rows by each LinkedResourceVm's DisplayCategory, which LoadLinkedResources sets
        // through ResourceHelper.GetDisplayCategory.
        PropertyGroupDescription groupDescription = new PropertyGroupDescription("DisplayCategory");
        LinkedResCollectionview.GroupDescriptions.Add(groupDescription);
    }

    private bool _isSelected;

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            SetProperty(ref _isSelected, value);
            // Runs on every set, even when the value is unchanged. ValidateRefresh only alters
            // CanRefresh for Access Control partners.
            ValidateRefresh();
        }
    }

    public ObservableCollection<LinkedResourceVm> LinkedResources
    {
        get => _linkedResources;
        set => SetProperty(ref _linkedResources, value);
    }

    public void Load(ExternalPartner externalPartner)
    {
        _externalPartner = externalPartner;
        // A missing device or endpoint yields false. Likewise, Port below falls back to 11001 and
        // Address and UserName become null.
        Secured = _externalPartner.PartnerDevice?.EndPoint?.Secured ?? false;
        Name = _externalPartner.Name;
        EventPort = _externalPartner.EventPort;
        Address = _externalPartner.PartnerDevice?.EndPoint?.Host;
        Port = _externalPartner.PartnerDevice?.EndPoint?.Port ?? 11001;
        UserName = _externalPartner.PartnerDevice?.Credentials?.Username;
        // The stored password goes to OldPassword, not Password. Password is the field for a newly
        // entered value and is cleared by RegisterPorps.
        OldPassword = _externalPartner.PartnerDevice?.Credentials?.Password;
        // Guid.Parse throws if the partner's Id is not a GUID string, and the exception leaves
        // Load.
        Id = Guid.Parse(_externalPartner.Id);

        if(IsFaceRecognization)
        {
            // Built as ServerUrl, then the fixed external-events path, then the listener's
            // HttpUrlExtension. It needs ExternalEventListener to be non-null for these partners.
            TargetEndpointUrl = _appConfigService.ServerUrl + "/AppServer/api/v1/external-events/events/" + _externalPartner.ExternalEventListener.HttpUrlExtension;
        }
        // LoadLinkedResources is async void and not awaited, so the list may still be filling when
        // Load returns.
        LoadLinkedResources();
        // Called last so that the change-tracking snapshots capture the values just loaded.
        RegisterPorps();
    }

    public void LoadCommand(ICommand selectPartnerCommand)
    {
        SelectPartnerCommand = selectPartnerCommand;
    }

    /// <summary>
    /// Exceptions are swallowed. Access Control partners match no branch, so their list is always
    /// cleared. Only LPR narrows the list to LPR sensor resources. Thermal radar and facial
    /// recognition take every resource of the partner device.
    /// </summary>
    public async void LoadLinkedResources()
    {
        try
        {
            List<ResourceModel> resources = null;
            // A resource matches when its DeviceId equals the partner device's Id. LPR
            // additionally requires the LPRSensorResource type.
            if (IsLprPartner)
                resources = _resourceService.ResourceStreamModels.Where(item => item.ResourceType == ResourceType.LPRSensorResource && _externalPartner.PartnerDevice.Id == item.DeviceId).ToList();

            else if (IsThermalRadar)
                resources = _resourceService.ResourceStreamModels.Where(item => _externalPartner.PartnerDevice.Id == item.DeviceId).ToList();

            else if (IsFaceRecognization)
                resources = _resourceService.ResourceStreamModels.Where(item =>  _externalPartner.PartnerDevice.Id == item.DeviceId).ToList();
            // Null here means no partner-type branch matched, which is the Access Control case.
            if (resources != null)
            {
                var linkedResources = resources.Select(v => new LinkedResourceVm()
                {
                    Id = v.Id,
                    Name = v.Name,
                    ResourceType = v.ResourceType,
                    NevigateToResourceCommand = NevigateToResourceCommand,
                    DisplayCategory = ResourceHelper.GetDisplayCategory(v) 
                }).ToList();

                // The collection is bound through LinkedResCollectionview, so it is changed on the
                // dispatcher thread.
                await this.RunOnDispatcher(() =>
                {
                    LinkedResources.Clear();
                    LinkedResources.AddRange(linkedResources);
                });
            }
            else
                await this.RunOnDispatcher(() => { LinkedResources.Clear(); });
        }
        catch(Exception )
        {

        }
    }

    /// <summary>
    /// Partner types are detected by exact, case-sensitive comparison of PartnerType.Name.
    /// GetPartner compares the same strings.
    /// </summary>
    public bool IsThermalRadar 
    {
        get => _externalPartner.PartnerType.Name == "Thermal Radar";
    } 
    public bool IsLprPartner
    {
        get => _externalPartner.PartnerType.Name == "LPR";
    }
    public bool IsAccessControlPartner 
    {
        get => _externalPartner.PartnerType.Name == "Access Control";
    } 
    public bool IsFaceRecognization 
    {
        get => _externalPartner.PartnerType.Name == "Facial Recognition";
    } 

    public string PartnerName
    {
        get => _externalPartner.Partner.Name;
    }

    public string PartnerType
    {
        get => _externalPartner.PartnerType.Name;
    }

    private string _name;
    public string Name
    {
        get => _name;
        set => SetProperty(ref _name, value);
    }

    private int _eventPort;
    public int EventPort
    {
        get => _eventPort;
        set => SetProperty(ref _eventPort, value);
    }

    private string _address;
    public string Address
    {
        get => _address;
        set => SetProperty(ref _address, value);
    }

    private int _port;
    public int Port
    {
        get => _port;
        set => SetProperty(ref _port, value);
    }

    private bool _secured;
    public bool Secured
    {
        get => _secured;
        set => SetProperty(ref _secured, value);
    }

    private bool _canRefresh;
    public bool CanRefresh
    {
        get => _canRefresh;
        set => SetProperty(ref _canRefresh, value);
    }

    private string _userName;
    public string UserName
    {
        get => _userName;
        set => SetProperty(ref _userName, value);
    }

    private string _password;
    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    public string OldPassword { get; set; }

    private bool _changeCredentials;
    public bool ChangeCredentials
    {
        get => _changeCredentials;
        set => SetProperty(ref _changeCredentials, value);
    }
    private string _targetEndpointUrl;
    public string TargetEndpointUrl
    {
        get => _targetEndpointUrl;
        set => SetProperty(ref _targetEndpointUrl, value);
    }
    /// <summary>
    /// Each field's current value is copied into a local, and the registered lambda compares the
    /// live property against that copy. For example, if Port was loaded as 11001 and the user types
    /// 11002, the "Port" check returns true. ChangeCredentials is registered as its own flag, so
    /// checking it counts as a change.
    /// </summary>
    public void RegisterPorps()
    {
        // Reset before snapshotting, so a fresh baseline never starts with a pending credential
        // change or leftover password text.
        ChangeCredentials = false;
        Password = string.Empty;        
        string name = Name;
        RegisterProp("Name", () => Name != name);

        string address = Address;
        RegisterProp("Address", () => Address != address);
        
        int port = Port;
        RegisterProp("Port", () => Port != port);
        
        int eventPort = EventPort;
        RegisterProp("EventPort", () => eventPort != EventPort);

        RegisterProp("ChangeCredentials", () => ChangeCredentials);
    }

    public DelegateCommand<LinkedResourceVm> NevigateToResourceCommand => _nevigateToResourceCommand ?? (_nevigateToResourceCommand = new DelegateCommand<LinkedResourceVm>(ExecuteNavigateToResourceCommand));
    private DelegateCommand<LinkedResourceVm> _nevigateToResourceCommand;
    private void ExecuteNavigateToResourceCommand(LinkedResourceVm linkedResourceVm)
    {
        // A null resource still navigates, with Guid.Empty as the id and Cameras as the config
        // type, through GetConfigType(null).
        var paramiters = new NavigationParameters()
        {
            { "id", linkedResourceVm?.Id ?? Guid.Empty },
            { "configType", GetConfigType(linkedResourceVm?.ResourceType) },
        };
        RunContext?.RequestNavigation(paramiters);
    }

    public ICommand NevigateToDeviceCommand => _nevigateToDeviceCommand ?? (_nevigateToDeviceCommand = new DelegateCommand(ExecuteNNevigateToDeviceCommand));
    private void ExecuteNNevigateToDeviceCommand()
    {
        var paramiters = new NavigationParameters()
        {
            { "id", _externalPartner?.PartnerDevice?.Id  },
            { "configType", ConfigTypeEnum.CameraAndDevices }
        };
        RunContext?.RequestNavigation(paramiters);
    }
    public ICommand NevigateToExernalEventCommand => _nevigateToExernalEventCommand ?? (_nevigateToExernalEventCommand = new DelegateCommand(ExecuteNevigateToExernalEventCommand));
    private void ExecuteNevigateToExernalEventCommand()
    {
        // The guard avoids passing a null Id to the Guid constructor. A non-GUID string would
        // still throw there.
        if (_externalPartner?.ExternalEventListener?.Id == null)
            return;
        var paramiters = new NavigationParameters()
        {
            { "id", new Guid(_externalPartner?.ExternalEventListener?.Id)  },
            { "configType", ConfigTypeEnum.ExternalEvent }
        };
        RunContext?.RequestNavigation(paramiters);
    }
    /// <summary>
    /// Maps a ResourceType to the ConfigTypeEnum member with the same name, ignoring case. A null
    /// type, or a name with no counterpart, falls back to Cameras.
    /// </summary>
    private ConfigTypeEnum GetConfigType(ResourceType? resourceType)
    {
        if (Enum.TryParse((resourceType?.ToString()), true, out ConfigTypeEnum _enum ))
        {
            return _enum;
        }
        else
            return ConfigTypeEnum.Cameras;
    }

    /// <summary>
    /// Enabled only while IsDirty is true. ObservesProperty re-evaluates that condition whenever
    /// IsDirty raises a change.
    /// </summary>
    public ICommand SaveCommand => _saveCommand ?? (_saveCommand =
        new DelegateCommand(ExecuteSaveCommand, () => IsDirty)
            .ObservesProperty(() => IsDirty));
    public ICommand SelectPartnerCommand { get; set; }

    private async void ExecuteSaveCommand()
    {
        try
        {
            // The original references are kept so that a failed update can put them back.
            var oldEndPoint = _externalPartner.PartnerDevice.EndPoint;
            var oldCredentials = _externalPartner.PartnerDevice.Credentials;
            var oldName = _externalPartner.Name;
            var oldEventPort = _externalPartner.EventPort;
            // _externalPartner is changed before the update call. If the call reports an error,
            // the earlier values are put back.
            _externalPartner.PartnerDevice.EndPoint = new EndPoint() { Host = Address, Port = Port, Secured  = Secured }; ;
            // A new password is stored as "Basic " plus Base64 of "user:password". For user "a"
            // and password "b" that is "Basic YTpi". Without ChangeCredentials, the loaded
            // OldPassword is sent unchanged.
            _externalPartner.PartnerDevice.Credentials = new Credentials() { Username = UserName, Password = (ChangeCredentials) ? "Basic " + Convert.ToBase64String(Encoding.UTF8
                    .GetBytes(UserName + ":" + Password)) : OldPassword };
            _externalPartner.Name = Name;
            _externalPartner.EventPort = EventPort;
            var resp = await _partnerService.UpdateExternalPartnerWithErrorResp(_externalPartner);
            
            // A null response, or any non-blank error message, counts as failure.
            if(resp  == null || !string.IsNullOrWhiteSpace(resp.Error?.Message))
            {
                _externalPartner.PartnerDevice.EndPoint = oldEndPoint;
                _externalPartner.PartnerDevice.Credentials = oldCredentials;
                _externalPartner.Name = oldName;
                _externalPartner.EventPort = oldEventPort;
                ((AlertVm)_errorMsgDialog.Content).Content = resp?.Error?.Message ?? _localeService.GetLocaleString("4972");
                ShowDialog(_errorMsgDialog);
                return;
            } 
            // Only a successful save makes the entered values the new clean baseline.
            RefreshRegistry();
        }
        catch (Exception)
        {
            ((AlertVm)_errorMsgDialog.Content).Content = _localeService.GetLocaleString("4972");
            ShowDialog(_errorMsgDialog);
        }
      }

    /// <summary>
    /// Old snapshots are cleared before re-registering, so the saved values become the new baseline
    /// and IsDirty starts false. RegisterPorps also clears Password and ChangeCredentials.
    /// </summary>
    private void RefreshRegistry()
    {
        ClearRegistries();
        RegisterPorps();
        IsDirty = false;
    }

    public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand =
        new DelegateCommand(ExecuteCancelCommand, () => IsDirty)
            .ObservesProperty(() => IsDirty));

    /// <summary>
    /// Re-runs Load on the stored partner, which discards edits and takes new snapshots. After a
    /// failed save that partner already holds the restored values.
    /// </summary>
    private void ExecuteCancelCommand()
    {
        Password = string.Empty;
        Load(_externalPartner);
    }
    public ICommand RefreshUserCommand => _refreshUserCommand ?? (_refreshUserCommand = new DelegateCommand(ExecuteRefreshUserCommand));
    /// <summary>
    /// Only Access Control partners are evaluated, and other types keep their current CanRefresh.
    /// Once the resource dialog has built its tree, refresh needs a selected Door. Before that, it
    /// needs a VaxUser resource on the partner device.
    /// </summary>
    private void ValidateRefresh()
    {
        if (IsAccessControlPartner)
        {
            if(_partnerResourcesVm.VaxTreeVm != null)
            {
                ObservableCollection<ResourceItem> vaxResources = _partnerResourcesVm.VaxTreeVm.GetVaxResources();
                CanRefresh = vaxResources?.Any(i => i.IsSelected && i.SourceType == SourceType.Door) ?? false;
            }
            else
            {
                CanRefresh = _resourceService.ResourceStreamModels.Any(item =>  _externalPartner.PartnerDevice.Id == item.DeviceId && item.ResourceType == ResourceType.VaxUser);
            }
        }
    }
    /// <summary>
    /// The success dialog appears only when RefreshUserInfo returns true. A false result or an
    /// exception shows nothing, and the spinner is hidden in either case.
    /// </summary>
    private async void ExecuteRefreshUserCommand()
    {
        try
        {
            ShowProgressSpinner();
            if (await _partnerService.RefreshUserInfo(Id))
            {
                ShowDialog(_msgDialog);
            }

        }
        catch (Exception)
        {
        }
        finally
        {
            HideProgressSpinner();
        }
    }

    public ICommand AddesourceCommand => _addResourceCommand ?? (_addResourceCommand = new DelegateCommand(ExecuteAddResourceCommand));
    /// <summary>
    /// The dialog gets a partner model built from the current field values, and its modification
    /// flag is reset. Its resources are loaded before the dialog is shown, so if loading throws,
    /// the dialog never opens.
    /// </summary>
    private async void ExecuteAddResourceCommand()
    {
        try
        {
            ShowProgressSpinner();
            _partnerResourcesVm.PartnerModel = GetPartner();
            _partnerResourcesVm.IsSelectionModified = false;
            await _partnerResourcesVm.LoadResources(PartnerType, PartnerName, Id);
            ShowDialog(_partnerResourcesDialog);
        }
        catch (Exception)
        {
        }
        finally
        {
            HideProgressSpinner();
        }
    }

    public ICommand DialogCancelCommand => _DialogCancelCommand ?? (_DialogCancelCommand = new DelegateCommand(ExecuteDialogCancelCommand));
    /// <summary>
    /// After hiding the dialog, the resources are reloaded for the same partner, and CanRefresh is
    /// recomputed against the tree the dialog may have created.
    /// </summary>
    private async void ExecuteDialogCancelCommand()
    {
        try
        {
            HideDialog(_partnerResourcesDialog);
            await _partnerResourcesVm.LoadResources(PartnerType, PartnerName, Id);
            ValidateRefresh();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Builds the type-specific model that the resource dialog uses. A PartnerType matching none of
    /// the four strings returns null.
    /// </summary>
    public PartnerModel GetPartner()
    {
        PartnerModel _partnerModel = null;
        if (PartnerType == "Access Control")
        {
            // Access Control sends OldPassword as loaded, while Thermal Radar below wraps
            // OldPassword in the "Basic " Base64 form.
            _partnerModel = new VaxPartnerModel()
            {
                Credentials = new Credentials() { Username = UserName, Password = OldPassword },
                EndPoint = new EndPoint() { Host = Address, Port = Port, Secured = Secured },
                Name = Name,
                PartnerId = "00000000-0000-0000-0000-000000000004",
                PartnerTypeId = "00000000-0000-0000-0000-000000000003"
            };
        }
        else if (PartnerType == "LPR")
        {
            _partnerModel = new LPRPartnerModel()
            {
                ExternalEventListenerPort = EventPort,
                Name = Name,
                PartnerId = "00000000-0000-0000-0000-000000000006",
                PartnerTypeId = "00000000-0000-0000-0000-000000000002"
            };
            // The LPR model's PartnerId is replaced only for this one PartnerName.
            if(PartnerName == "Neural Labs")
            {
                _partnerModel.PartnerId = "00000000-0000-0000-0000-000000000002";
            }

        }
        else if (PartnerType == "Facial Recognition")
        {
            // Facial Recognition carries no endpoint, credentials or listener port.
            _partnerModel = new FRPartnerModel()
            {
                Name = Name,
            
                PartnerId = "00000000-0000-0000-0000-000000000007",
                PartnerTypeId = "00000000-0000-0000-0000-000000000005"
            };
        }    
        else if (PartnerType == "Thermal Radar")
        {
            _partnerModel = new ThermalPartnerModel()
            {
                Credentials = new Credentials() { Username = UserName, Password = "Basic " + Convert.ToBase64String(Encoding.UTF8
                    .GetBytes(UserName + ":" + OldPassword))},
                EndPoint = new EndPoint() { Host = Address, Port = Port },
                ExternalEventListenerPort = EventPort,
                Name = Name,
                PartnerId = "00000000-0000-0000-0000-000000000001",
                PartnerTypeId = "00000000-0000-0000-0000-000000000001"
            };
        }
        return _partnerModel;
    }

    /// <summary>
    /// Both message dialogs use their close command for OK and Cancel alike, so either button just
    /// hides the dialog.
    /// </summary>
    public ICommand CloseMasgDialog => _closeMasgDialogCommand ?? (_closeMasgDialogCommand = new DelegateCommand(ExecuteCloseMasgDialog));
    private void ExecuteCloseMasgDialog()
    {
        HideDialog(_msgDialog);
    }
    public ICommand CloseErrMasgDialog => _closeErrMasgDialogCommand ?? (_closeErrMasgDialogCommand = new DelegateCommand(ExecuteCloseErrMasgDialog));
    private void ExecuteCloseErrMasgDialog()
    {
        HideDialog(_errorMsgDialog);
    }
    /// <summary>
    /// Backing fields for the lazily created commands. Each is built on first access of its
    /// property and then reused.
    /// </summary>
    private ICommand _nevigateToDeviceCommand;
    private ICommand _nevigateToExernalEventCommand;
    private ICommand _saveCommand;
    private ICommand _cancelCommand;
    private ICommand _refreshUserCommand;
    private ICommand _addResourceCommand;
    private ICommand _DialogCancelCommand;
    private ICommand _closeMasgDialogCommand;
    private ICommand _closeErrMasgDialogCommand;
}
