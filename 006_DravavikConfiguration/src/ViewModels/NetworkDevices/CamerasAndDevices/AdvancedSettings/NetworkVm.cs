/*
 * Rebuilds one NetworkInterfaceVm per interface the server reports, each registered so its edits
 * mark the page changed, and on save sends every interface's model in one request, then reloads
 * from the server.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Dravavik.Common.Models.Configuration;
using Dravavik.Configuration.Contracts;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices.AdvancedSettings
{
    /// <summary>
    /// The device's physical network interfaces, read from the server on each load or reset and
    /// sent back together on save.
    /// </summary>
    public class NetworkVm : SettingBaseVm
    {
        private readonly ICameraAndDeviceService _cameraAndDeviceService;
        private Guid _deviceId;

        public NetworkVm(ICameraAndDeviceService cameraAndDeviceService)
        {
            _cameraAndDeviceService = cameraAndDeviceService;
            Header = "Network";
        }

        public ObservableCollection<NetworkInterfaceVm> NetworkInterfaces { get; } = new();

        public override void Load(UpdateDeivceReqModel deviceModel)
        {
            _deviceId = deviceModel.Id;
            Reset();
        }

        /// <summary>
        /// Nothing is sent while an interface holds an invalid address.
        /// </summary>
        public override async void Save()
        {
            if (NetworkInterfaces.Any(v => v.HasError)) return;
            // GetModelNWI gives a one-element list per interface, which SelectMany joins into one
            // list.
            var interfaces = NetworkInterfaces.SelectMany(v => v.GetModelNWI()).ToList();
            if (await _cameraAndDeviceService.ChangeDevNWDetails(_deviceId, interfaces))
            {
                // Only success reloads; on failure the edits stay.
                Reset();
            }
        }

        public override async void Reset()
        {
            // Registrations and rows are dropped before the fetch, so while it runs the page shows
            // no interfaces and no changes.
            ClearRegistries();
            NetworkInterfaces.Clear();
            ResetChangeStatus();
            var interfaces = await _cameraAndDeviceService.GetDeviceNetworkInterface(_deviceId);
            // A null reply leaves the list empty.
            foreach (var model in interfaces ?? new())
            {
                var item = new NetworkInterfaceVm();
                item.LoadModel(model);
                // Each edit is judged against the values just loaded.
                var (dhcp, ipAddress, subnetBits, gateway) = (item.Dhcp, item.IpAddress, item.SubnetBits, item.Gateway);
                // Each closure compares with its own item's loaded values held in the locals
                // above; for example, an interface loaded with 24 subnet bits and edited to 16
                // marks the page changed.
                item.RegisterProp(nameof(item.Dhcp), () => dhcp != item.Dhcp);
                item.RegisterProp(nameof(item.IpAddress), () => ipAddress != item.IpAddress);
                item.RegisterProp(nameof(item.SubnetBits), () => subnetBits != item.SubnetBits);
                item.RegisterProp(nameof(item.Gateway), () => gateway != item.Gateway);
                RegisterObject(item);
                NetworkInterfaces.Add(item);
            }
        }
    }
}
