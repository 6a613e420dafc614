/*
 * Exposes one internet gateway record as bindable properties for an item in a navigable list. Load
 * keeps the model in GatewayModel and copies its id, name, version and endpoint fields into the
 * properties. Each property setter passes its new value and its own name to the inherited
 * SetProperty. The remove commands are assigned from outside and receive the item as an
 * INavigationalItem.
 */
using Prism.Commands;
using System;
using System.ComponentModel;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Configuration;
using Dravavik.Common.UI.Helpers;
using Dravavik.Configuration.ViewModels.Common;

namespace Dravavik.Configuration.ViewModels.SystemSettings.InternetGateway
{
	public class GatewayItemVm : ChangeNotifier, INavigationalItem, INotifyPropertyChanged
	{
		private bool _isSelected;
		private string _name;
		private string _ipAddress;
		private int _port;
		private bool _secured;
		private string _version;

		public InternetGatewayModel GatewayModel
		{
			get; private set;
		}

		public void Load(InternetGatewayModel internetGatewayModel)
		{
			GatewayModel = internetGatewayModel;
			Id = GatewayModel.Id;
			Name = GatewayModel.Name;
			Version = GatewayModel.Version;
			var endPoint = GatewayModel.EndPoint;
			// With no endpoint, IpAddress, Port and Secured are not reset and keep whatever values
			// they held before this call.
			if (endPoint is not null)
			{
				IpAddress = endPoint.Host;
				Port = endPoint.Port;
				Secured = endPoint.Secured;
			}
		}

		public bool IsSelected
		{
			get => _isSelected;
			set => SetProperty(ref _isSelected, value, nameof(IsSelected));
		}

		public Guid Id { get; set; }

		public DelegateCommand<INavigationalItem> RemoveItemCommand { set; get; }
		public DelegateCommand<INavigationalItem> RemoveItemMouseHoverCommand { set; get; }

		public string Name
		{
			set => SetProperty(ref _name, value, nameof(Name));
			get => _name;
		}

		public string IpAddress
		{
			set => SetProperty(ref _ipAddress, value, nameof(IpAddress));
			get => _ipAddress;
		}

		public int Port
		{
			set => SetProperty(ref _port, value, nameof(Port));
			get => _port;
		}

		public bool Secured
		{
			set => SetProperty(ref _secured, value, nameof(Secured));
			get => _secured;
		}

		public string Version
		{
			set => SetProperty(ref _version, value, nameof(Version));
			get => _version;
		}
	}
}
