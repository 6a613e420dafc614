using System;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs
{
	/// <summary>
	/// One NVR of the NVR list: the server's model, its shown name and address, and its live status,
	/// which the panels follow through PropertyChanged.
	/// </summary>
	public class NvrItem : ChangeNotifier
	{
		private string _name;
		private string _ipAddress;
		private NvrStatus _nvrStatus;
		private bool _isSelected;

		public NvrItem(Nvr nvr)
		{
			Nvr = nvr;
			Name = nvr.Name;
			IpAddress = nvr.EndPoint?.Host;
		}

		public Nvr Nvr { get; }

		public Guid Id => Nvr.Id;

		public string Name
		{
			get => _name;
			set => SetProperty(ref _name, value, nameof(Name));
		}

		public string IpAddress
		{
			get => _ipAddress;
			set => SetProperty(ref _ipAddress, value, nameof(IpAddress));
		}

		public NvrStatus NvrStatus
		{
			get => _nvrStatus;
			set => SetProperty(ref _nvrStatus, value, nameof(NvrStatus));
		}

		/// <summary>
		/// Checked in the NVR list; the panels show every checked NVR.
		/// </summary>
		public bool IsSelected
		{
			get => _isSelected;
			set => SetProperty(ref _isSelected, value, nameof(IsSelected));
		}

		public bool IsNvrOnline() => NvrStatus == NvrStatus.Online;
	}
}
