/*
 * Runs a two-page dialog that configures a primary and a backup server. Load fills the local IP
 * choices and any existing settings for the pair; page 1 takes the node names and the backup's
 * address, page 2 the shared address, and CanExecuteNext gates NextCommand per page.
 * GetBackUpServerInfo queries the backup host's interfaces, derives the subnet mask and gateway,
 * and fills both adapter lists. It has to succeed before SaveSetting, which reads the selected
 * adapters to build the two nodes. Reset restores the defaults and detaches the property-change
 * handler that Load attaches.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Models.App;
using Dravavik.Common.UI.Constants;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;

namespace Dravavik.Configuration.ViewModels.SystemSettings.AppServerRedundency;

public class RedundencyDialogVm : LocaleVm
{
    #region Private Fields

    private readonly IQuickConfigService _quickConfigService;
    /// <summary>
    /// Local interfaces loaded by Load, later turned into the active adapter list by
    /// GetBackUpServerInfo.
    /// </summary>
    private List<QuickConfigModel> _networkInfo;
    /// <summary>
    /// Interfaces reported by the backup host; its first entry supplies the subnet bits in both
    /// GetBackUpServerInfo and SaveSetting.
    /// </summary>
    private List<QuickConfigModel> _backServerInfo;
    private int _totalPageCount = 2;
    private int _page;
    /// <summary>
    /// Same defaults that Reset restores.
    /// </summary>
    private string _name = "Primary";
    private string _standbyName = "Backup";
    private string _selectedPrimaryIP;
    private string _backupIPAddress;
    private string _sharedIPAddress;
    private string _subnetMask;
    private string _gateway;
    private ObservableCollection<EthernetItemVm> _activeEthernetList;
    private ObservableCollection<EthernetItemVm> _standbyEthernetList;
    private EthernetItemVm _selectedActiveEthernet;
    private EthernetItemVm _selectedStandbyEthernet;
    private ObservableCollection<string> _iPAddressList;
    #endregion

    #region ctor

    public RedundencyDialogVm(IQuickConfigService quickConfigService)
    {
        _quickConfigService = quickConfigService;
    }
    #endregion

    #region Public Properties

    public int Page
    {
        get => _page;
        set => SetProperty(ref _page, value);
    }

    public string Name
    {
        // Name and StandbyName refresh NextCommand from their own setters, while BackupIPAddress
        // and SharedIPAddress do it through the PropertyChanged handler hooked up in Load.
        get => _name; set => SetProperty(ref _name, value, () => { NextCommand?.RaiseCanExecuteChanged(); });
    }

    public string StandbyName
    {
        get => _standbyName; set => SetProperty(ref _standbyName, value, () => { NextCommand?.RaiseCanExecuteChanged(); });
    }



    public string SelectedPrimaryIP
    {
        get => _selectedPrimaryIP;
        set => SetProperty(ref _selectedPrimaryIP, value);
    }

    public string BackupIPAddress
    {
        get => _backupIPAddress;
        set => SetProperty(ref _backupIPAddress, value);
    }

    public string SharedIPAddress
    {
        get => _sharedIPAddress;
        set => SetProperty(ref _sharedIPAddress, value);
    }

    public string SubnetMask
    {
        get => _subnetMask;
        set => SetProperty(ref _subnetMask, value);
    }

    public string Gateway
    {
        get => _gateway;
        set => SetProperty(ref _gateway, value);
    }

    public ObservableCollection<EthernetItemVm> ActiveEthernetList
    {
        get => _activeEthernetList;
        set => SetProperty(ref _activeEthernetList, value);
    }
    public ObservableCollection<EthernetItemVm> StandbyEthernetList
    {
        get => _standbyEthernetList;
        set => SetProperty(ref _standbyEthernetList, value);
    }

    public EthernetItemVm SelectedActiveEthernet
    {
        get => _selectedActiveEthernet;
        set => SetProperty(ref _selectedActiveEthernet, value);
    }
    public EthernetItemVm SelectedStandbyEthernet
    {
        get => _selectedStandbyEthernet;
        set => SetProperty(ref _selectedStandbyEthernet, value);
    }

    public ObservableCollection<string> IPAddressList
    {
        get => _iPAddressList;
        set => SetProperty(ref _iPAddressList, value);
    }

    public DelegateCommand NextCommand { get; set; }

    /// <summary>
    /// Each page has its own requirement: page 1 needs the backup address and both names, page 2
    /// only the shared address. Any other page value, e.g. 0 or 3, disables Next. Example: on page
    /// 2 with SharedIPAddress "" Next is off, and blank names would not matter there.
    /// </summary>
    public bool CanExecuteNext()
    {
        return 
             (!string.IsNullOrWhiteSpace(BackupIPAddress) && !string.IsNullOrWhiteSpace(Name) && !string.IsNullOrWhiteSpace(StandbyName) && Page == 1)
            ||(!string.IsNullOrWhiteSpace(SharedIPAddress) && Page == 2);
    }
    public ICommand CancelCommand { get; set; }
    private ICommand _backCommand;
    public ICommand BackCommand => _backCommand ?? (_backCommand = new DelegateCommand(ExecuteBackCommand));

    public ICommand ShowConfigureCommand { get; set; }
    #endregion


    /// <summary>
    /// Page has no lower bound here; Next is re-queried because its rule depends on Page.
    /// </summary>
    private void ExecuteBackCommand()
    {
        Page--;
        NextCommand?.RaiseCanExecuteChanged();
    }

    #region Public Methods


    /// <summary>
    /// async void, so callers cannot await it; Page is set before the first await, so it is already
    /// 1 when control returns to the caller.
    /// </summary>
    public async void Load(ResponseRedundencyModel rs)
    {
        Page = 1;

        var list = await _quickConfigService.GetPhysicalNetworkInterface();

        if (list != null)
        {
            _networkInfo = list;
            // Flattens every IPv4 address of every interface; an interface with no IPv4 data or no
            // addresses adds nothing. E.g. adapters holding [A] and [B, C] give A, B, C, and A
            // becomes the primary IP.
            var ipList = list.SelectMany(v => v.IPv4?.Addresses?.Select(s => s.IPAddress) ?? Enumerable.Empty<string>()).ToList();
             if (ipList != null && ipList.Any())
            {
                IPAddressList = new ObservableCollection<string>(ipList);
                this.SelectedPrimaryIP = IPAddressList.FirstOrDefault();
                // The handler is attached only when local addresses were found; Reset detaches it.
                this.PropertyChanged += RedundencyDialogVm_PropertyChanged;
            }
        }
        // Existing settings override the defaults: the first active node gives Name, the first
        // inactive one gives the backup host and StandbyName. If no node matches, these become
        // null and Next stays disabled on page 1.
        if(rs?.Nodes?.Any() == true)
        {
            var currentNode = rs.Nodes.FirstOrDefault(v => v.Active);
            var standbyNode = rs.Nodes.FirstOrDefault(v => !v.Active);
            this.BackupIPAddress = standbyNode?.Host;
            this.StandbyName = standbyNode?.Name;
            this.Name = currentNode?.Name;
            this.SharedIPAddress = rs.Shared?.IPAddress;
        }
        
    }

    /// <summary>
    /// Refreshes Next for the two address properties only; the name properties refresh it in their
    /// own setters.
    /// </summary>
    private void RedundencyDialogVm_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if(e.PropertyName == nameof(BackupIPAddress) || e.PropertyName == nameof(SharedIPAddress))
        {
            this.NextCommand?.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Returns false without a service call when BackupIPAddress is blank. With a non-empty reply,
    /// the first interface's first IPv4 address gives the subnet bits (0 if absent) and its first
    /// default gateway gives Gateway. Active adapters come from the local _networkInfo and standby
    /// ones from the reply, each list pre-selecting its first item. A null or empty reply sends the
    /// dialog back to page 1.
    /// </summary>
    public async Task<bool> GetBackUpServerInfo()
    {
        this.ShowSpinner = true;
        bool val = false;
        if(!string.IsNullOrWhiteSpace(BackupIPAddress))
        {
            this._backServerInfo = await _quickConfigService.GetRedundancyPni(BackupIPAddress);
            if (this._backServerInfo != null && this._backServerInfo.Any())
            {
                var subnetBits = this._backServerInfo.FirstOrDefault().IPv4?.Addresses[0]?.SubnetBits ?? 0;
                this.SubnetMask = Services.NetworkDevices.QuickConfigService.GetSubNetMask(subnetBits);
                this.Gateway = this._backServerInfo.FirstOrDefault().IPv4?.DefaultGateways?.FirstOrDefault();

                var activeList = this._networkInfo?.Select(v =>new EthernetItemVm()
                {
                    Name = v.Name,
                    MacAddress = v.MacAddress
                })?.ToList();

                if (activeList != null && activeList.Any())
                {
                    this.ActiveEthernetList = new ObservableCollection<EthernetItemVm>(activeList);
                    this.SelectedActiveEthernet = this.ActiveEthernetList.FirstOrDefault();
                }
                var standbyList = this._backServerInfo.Select(v => new EthernetItemVm()
                {
                    Name = v.Name,
                    MacAddress = v.MacAddress
                })?.ToList();
                if (standbyList != null && standbyList.Any())
                {
                    this.StandbyEthernetList = new ObservableCollection<EthernetItemVm>(standbyList);
                    this.SelectedStandbyEthernet = this.StandbyEthernetList.FirstOrDefault();
                }

                val = true;
            }
            else
            {
                this.Page = 1;
                NextCommand?.RaiseCanExecuteChanged();
                val = false;
            }
        }
        

        this.ShowSpinner = false;
        return val;
    }
    #endregion

    /// <summary>
    /// Depends on GetBackUpServerInfo having selected both adapters, since their Name and
    /// MacAddress are read directly. The first node is this machine's adapter and chosen IP, the
    /// second is the backup. SubnetBits comes from the backup's first address and falls back to 22
    /// when none was loaded. The service's ErrorModel is passed back unchanged.
    /// </summary>
    public async Task<ErrorModel> SaveSetting()
    {
        this.ShowSpinner = true;
        var redunancyModel = new RedundencyModel()
        {
            Nodes = new List<Node>()
            {
                new ()
                {
                    AdapterName = this.SelectedActiveEthernet.Name,
                    Host = this.SelectedPrimaryIP,
                    MacAddress = this.SelectedActiveEthernet.MacAddress,
                    Name = this.Name
                },
                new ()
                {
                    AdapterName = this.SelectedStandbyEthernet.Name,
                    Host = this.BackupIPAddress,
                    MacAddress = this.SelectedStandbyEthernet.MacAddress,
                    Name = this.StandbyName
                }
            },
            Shared = new Shared()
            {
                DefaultGateway = this.Gateway,
                IPAddress = this.SharedIPAddress,
                SubnetBits = this._backServerInfo?.FirstOrDefault()?.IPv4?.Addresses[0]?.SubnetBits ?? 22
            }
        };
        var err = await _quickConfigService.SaveRedundancySetting(redunancyModel);

        this.ShowSpinner = false;
        return err;
    }

    /// <summary>
    /// The address properties are cleared before the handler is detached, so those changes still
    /// refresh NextCommand.
    /// </summary>
    public void Reset()
    {
        Name = "Primary";
        StandbyName = "Backup";
        this.SharedIPAddress = string.Empty;
        this.BackupIPAddress = string.Empty;
        this.PropertyChanged -= RedundencyDialogVm_PropertyChanged;
       
    }
}

/// <summary>
/// Name and MAC of one adapter, built from a QuickConfigModel in GetBackUpServerInfo and copied
/// into a Node in SaveSetting.
/// </summary>
public class EthernetItemVm
{
    public string Name { get; set; }
    public string MacAddress { get; set; }
}
