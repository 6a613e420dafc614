using System;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.NVR;
using Dravavik.Common.Models.Resources;
using Dravavik.Common.UI.Helpers;

namespace Dravavik.Configuration.ViewModels.NetworkDevices.Nvrs
{
	/// <summary>
	/// One recording volume of an NVR in the archive drive panel. Allocation, size and the cloud
	/// bucket's retention days are edited; IsDirty tells the panel which volumes to save.
	/// </summary>
	public class NvrVolumeVm : ChangeNotifier
	{
		private bool _allocated;
		private long _allocatedSize;
		private int _bucketRetentionDays;

		public NvrVolumeVm(INvrService nvrService)
		{
		}

		/// <summary>
		/// A network or cloud drive is allocated while it is enabled; a local drive by its own flag.
		/// </summary>
		public void LoadModel(Volume volume, Nvr nvr)
		{
			ClearRegistries();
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
