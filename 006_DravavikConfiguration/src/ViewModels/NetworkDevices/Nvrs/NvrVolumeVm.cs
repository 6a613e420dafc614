using System;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.NVR;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;
using Dravavik.Common.UI.ViewModels;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs
{
	/// <summary>
	/// One recording volume of an NVR in the archive drive panel. Allocation, size and the cloud
	/// bucket's retention days are edited; IsDirty tells the panel which volumes to save. A network
	/// folder's or cloud bucket's login is changed in its own dialog.
	/// </summary>
	public class NvrVolumeVm : ChangeNotifier
	{
		private bool _allocated;
		private long _allocatedSize;
		private int _bucketRetentionDays;
		private readonly INvrService _nvrService;
		private Nvr _nvr;
		private DialogVm _dialogVm;
		private ICommand _editCredentialsCommand;

		public NvrVolumeVm(INvrService nvrService)
		{
			_nvrService = nvrService;
		}

		public ICommand EditCredentialsCommand => _editCredentialsCommand ??= new DelegateCommand(EditCredentials, () => IsNetworkDrive);

		/// <summary>
		/// The dialog tests the new login against the NVR and saves it once the test passed.
		/// </summary>
		private void EditCredentials()
		{
			_dialogVm = new DialogVm
			{
				Margin = new Thickness(0, 100, 0, 0),
				Width = 450,
				Height = 450,
				ShowHeader = true,
				Header = "Edit Credentials",
				ShowActionButtons = false,
			};
			_dialogVm.CancelCommand = new DelegateCommand(() => HideDialog(_dialogVm));
			if (IsCloud)
			{
				var cloudVm = new NvrEditNetworkCloudCredentialDialogVm(_nvrService) { CancelCommand = _dialogVm.CancelCommand };
				cloudVm.LoadModel(_nvr, Volume);
				_dialogVm.Content = cloudVm;
			}
			else
			{
				var folderVm = new NvrEditNetworkFolderCredentialDialogVm(_nvrService) { CancelCommand = _dialogVm.CancelCommand };
				folderVm.LoadModel(_nvr, Volume);
				_dialogVm.Content = folderVm;
			}

			ShowDialog(_dialogVm);
		}

		/// <summary>
		/// A network or cloud drive is allocated while it is enabled; a local drive by its own flag.
		/// </summary>
		public void LoadModel(Volume volume, Nvr nvr)
		{
			ClearRegistries();
			_nvr = nvr;
			Volume = volume;
			VolumeId = volume.VolumeId;
			Root = volume.Root;
			VolumeType = volume.Type;
			IsCloud = volume.IsCloud || volume.Type == VolumeType.Cloud;
			IsNetworkDrive = IsCloud || volume.Type == VolumeType.Network;
			Allocated = IsNetworkDrive ? volume.StorageExtraData?.IsDriveEnable ?? false : volume.Allocated;
			AllocatedSize = volume.AllocatedSize;
			BucketRetentionDays = volume.StorageExtraData?.RetentionDays ?? 0;

			var allocated = Allocated;
			RegisterProp(nameof(Allocated), () => allocated != Allocated);
			var allocatedSize = AllocatedSize;
			RegisterProp(nameof(AllocatedSize), () => allocatedSize != AllocatedSize);
			var bucketRetentionDays = BucketRetentionDays;
			RegisterProp(nameof(BucketRetentionDays), () => bucketRetentionDays != BucketRetentionDays);
		}

		public Volume Volume { get; private set; }
		public Guid? VolumeId { get; private set; }
		public string Root { get; private set; }
		public VolumeType VolumeType { get; private set; }
		public bool IsCloud { get; private set; }
		public bool IsNetworkDrive { get; private set; }

		public bool Allocated
		{
			get => _allocated;
			set => SetProperty(ref _allocated, value, nameof(Allocated));
		}

		public long AllocatedSize
		{
			get => _allocatedSize;
			set => SetProperty(ref _allocatedSize, value, nameof(AllocatedSize));
		}

		public int BucketRetentionDays
		{
			get => _bucketRetentionDays;
			set => SetProperty(ref _bucketRetentionDays, value, nameof(BucketRetentionDays));
		}
	}
}
