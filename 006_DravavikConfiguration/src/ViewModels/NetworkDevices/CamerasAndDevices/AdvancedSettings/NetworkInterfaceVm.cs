using System.Collections.Generic;
using System.Linq;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.CamerasAndDevices.AdvancedSettings
{
	/// <summary>
	/// Editor of one physical network interface's IPv4 settings: DHCP, or a fixed address with its
	/// subnet bits and gateway. HasError is set while a fixed address or the gateway is not a valid
	/// IPv4 address. IPv6 and the other fields are sent back as loaded.
	/// </summary>
	public class NetworkInterfaceVm : ChangeNotifier
	{
		private NetworkInterface _model;
		private bool _dhcp;
		private string _ipAddress;
		private int _subnetBits;
		private string _gateway;

		public void LoadModel(NetworkInterface model)
		{
			_model = model;
			Name = model.Name;
			MacAddress = model.MacAddress;
			var address = model.IPv4?.Addresses?.FirstOrDefault();
			Dhcp = model.IPv4?.DHCP ?? false;
			IpAddress = address?.IPAddress;
			SubnetBits = address?.SubnetBits ?? 0;
			Gateway = model.IPv4?.DefaultGateways?.FirstOrDefault();
			Validate();
		}

		public List<NetworkInterface> GetModelNWI()
		{
			var ipv4 = _model.IPv4 ?? new IpConfigV4 { Enabled = true };
			ipv4.DHCP = Dhcp;
			if (!Dhcp)
			{
				ipv4.Addresses = new[] { new IP { IPAddress = IpAddress, SubnetBits = SubnetBits } };
				ipv4.DefaultGateways = string.IsNullOrWhiteSpace(Gateway) ? new string[0] : new[] { Gateway };
			}
			_model.IPv4 = ipv4;
			return new List<NetworkInterface> { _model };
		}

		private void Validate()
		{
			HasError = !Dhcp && (!(IpAddress?.IsValidIpAddress() ?? false)
				|| SubnetBits is < 1 or > 32
				|| (!string.IsNullOrWhiteSpace(Gateway) && !Gateway.IsValidIpAddress()));
		}

		public string Name { get; private set; }

		public string MacAddress { get; private set; }

		public bool Dhcp
		{
			get => _dhcp;
			set { SetProperty(ref _dhcp, value, nameof(Dhcp)); Validate(); }
		}

		public string IpAddress
		{
			get => _ipAddress;
			set { SetProperty(ref _ipAddress, value, nameof(IpAddress)); Validate(); }
		}

		public int SubnetBits
		{
			get => _subnetBits;
			set { SetProperty(ref _subnetBits, value, nameof(SubnetBits)); Validate(); }
		}

		public string Gateway
		{
			get => _gateway;
			set { SetProperty(ref _gateway, value, nameof(Gateway)); Validate(); }
		}
	}
}
