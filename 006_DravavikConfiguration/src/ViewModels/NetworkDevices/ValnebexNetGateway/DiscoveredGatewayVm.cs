using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.ValnebexNetGateway;

/// <summary>
/// The discovery dialog of the gateway page: the gateways discovery finds on the network. Picking
/// one fills the address of ManualGatewayVm's two steps (create the gateway and watch its status,
/// then add its Nucleus device).
/// </summary>
public class DiscoveredGatewayVm : ManualGatewayVm
{
    private readonly IDeviceDiscoveryService _deviceDiscoveryService;
    private readonly ObservableCollection<DeviceDetails> _discoveredGateways = new();
    private bool _isDiscoveryStarted;
    private DeviceDetails _selectedGateway;
    private ICommand _refreshCommand;

    public DiscoveredGatewayVm(IGatewayService gatewayService, IDeviceDiscoveryService deviceDiscoveryService,
        IResourceService resourceService, IResourceNotificationService resourceNotificationService)
        : base(gatewayService, resourceService, resourceNotificationService)
    {
        _deviceDiscoveryService = deviceDiscoveryService;
    }

    /// <summary>
    /// The scan starts when the dialog first shows the list, so the page's discovered-count
    /// instance scans nothing itself.
    /// </summary>
    public ObservableCollection<DeviceDetails> DiscoveredGateways
    {
        get
        {
            if (!_isDiscoveryStarted)
            {
                _isDiscoveryStarted = true;
                Discover();
            }

            return _discoveredGateways;
        }
    }

    public DeviceDetails SelectedGateway
    {
        get => _selectedGateway;
        set
        {
            SetProperty(ref _selectedGateway, value);
            var endPoint = value?.EndPoints?.FirstOrDefault();
            if (endPoint != null)
            {
                IpAddress = endPoint.Host;
                Port = endPoint.Port;
                Secured = endPoint.Secured;
            }
        }
    }

    /// <summary>
    /// The page sets the dialog's close here; the base closes through it once the device is added.
    /// </summary>
    public ICommand CancelCommand
    {
        get => CloseDialogCommand;
        set => CloseDialogCommand = value;
    }

    public ICommand RefreshCommand => _refreshCommand ??= new DelegateCommand(Discover);

    private async void Discover()
    {
        try
        {
            ShowProgressSpinner();
            var gateways = await _deviceDiscoveryService.GetDiscoveredGateways(CancellationToken.None);
            _discoveredGateways.Clear();
            foreach (var gateway in gateways ?? [])
                _discoveredGateways.Add(gateway);
        }
        catch (Exception)
        {
        }
        finally
        {
            HideProgressSpinner();
        }
    }
}
