/*
 * Request and response models for NVR storage and NVR registration. RecordingStorage lists Volume
 * entries, each with size counters, a fault count, a status and optional StorageExtraData for
 * cloud, priority and retention settings. The payload classes are bodies for adding, testing or
 * updating local, network and cloud archive drives. Their enum members use Newtonsoft's
 * StringEnumConverter, so they serialize as enum names rather than numbers. NvrSaveModel and
 * AddDiscoveredNvrModel carry credentials with one endpoint or an array of EndPoints, and
 * AddResponseModel reads back the new Id.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dravavik.Common.Models.NVR
{
    public class RecordingStorage
    {
        public Guid? SourceId { get; set; }
        public List<Volume> Volumes { get; set; }
    }

    public class RecordingStorageExpectedRetention
    {
        public string ExpectedRetention { get; set; }

        public RecordingStorageExpectedRetention()
        {
        }
    }

    public class Volume
    {
        public bool Allocated { get; set; }
        public long AllocatedSize { get; set; }
        public long Faults { get; set; }
        public bool IsCloud { get; set; }
        public string Root { get; set; }
        public VolumeStatus Status { get; set; }
        public StorageExtraData StorageExtraData { get; set; }
        public StorageType StorageType { get; set; }
        /// <summary>
        /// Nullable, unlike TotalSize and UsedSize, so a missing free-size value stays null instead
        /// of reading as 0.
        /// </summary>
        public long? TotalFreeSize { get; set; }
        public long TotalSize { get; set; }
        public VolumeType Type { get; set; }
        public long UsedSize { get; set; }
        public Guid? VolumeId { get; set; }
        public Volume()
        {
        }
    }

    public class StorageExtraData
    {
        public CloudType CloudType { get; set; }
        public string CloudConnectionData { get; set; }
        public Credentials Credentials { get; set; }
        public bool IsDriveEnable { get; set; }
        public int Priority { get; set; }
        public int RetentionDays { get; set; }

        public StorageExtraData()
        {
        }
    }
    public class NvrSaveModel
    {
        public Credentials Credentials { get; set; }
        public EndPoint EndPoint { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
        public NvrSaveModel()
        {
        }
    }
    public class AddDiscoveredNvrModel
    {
        public Credentials Credentials { get; set; }
        public Guid? DiscoveryUuid { get; set; }
        /// <summary>
        /// An array of candidate endpoints, where NvrSaveModel holds a single EndPoint.
        /// </summary>
        public EndPoints[] EndPoints { get; set; }
        public AddDiscoveredNvrModel()
        {
        }
    }

    public class EndPoints
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public bool Secured { get; set; }
        public EndPoints()
        {
        }
    }

    public class AddResponseModel
    {
        public Guid Id { get; set; }
        public AddResponseModel()
        {
        }
    }

    public class VolumePayload
    {
       private string _root;
        /// <summary>
        /// A plain pass-through over _root; get and set add no checks or conversion.
        /// </summary>
        public string Root
        {
            get => _root;
            set => _root = value;
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public VolumeType DriveType { get; set; }
        /// <summary>
        /// Defaults to 20 when the caller or the incoming JSON leaves it unset; the other drive
        /// payloads below set the same default.
        /// </summary>
        public long Size { get; set; } = 20;
    }
    public class NetworkDriveTestConnectionPayload
    {
       private string _path;
        public string Path
        {
            get => _path;
            set => _path = value;
        }

        public Credentials Credentials { get; set; }
    }

    public class NetworkCloudDriveTestConnectionPayload
    {
        string _path;
        public string Path
        {
            get => _path;
            set => _path = value;
        }
        public Credentials Credentials { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public CloudType CloudType { get; set; }
        /// <summary>
        /// Carried as a single string, separate from the CloudConnectionData class below; nothing
        /// here converts between the two.
        /// </summary>
        public string CloudConnectionData { get; set; }
    }
    public class CloudConnectionData
    {
        public string S3BucketPath { get; set; }
        public string S3BucketName { get; set; }
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
}

    public class AddArchiveDrivePayload
    {
        public string Root { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public VolumeType DriveType { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public StorageType StorageType { get; set; }
        /// <summary>
        /// This payload's extra data reuses Configuration.ChangeCredentialReqModel, while the cloud
        /// variant below uses CloudStorageExtraData.
        /// </summary>
        public Configuration.ChangeCredentialReqModel StorageExtradata { get; set; }

        public long Size { get; set; } = 20;
    }

    public class AddCloudArchiveDrivePayload
    {
        public string Root { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public VolumeType DriveType { get; set; } = VolumeType.Network;

        [JsonConverter(typeof(StringEnumConverter))]
        public StorageType StorageType { get; set; }
        public CloudStorageExtraData StorageExtradata { get; set; }

        public long Size { get; set; } = 20;
    }

    public class CloudStorageExtraData
    {
        public Credentials Credentials { get; set; } 
        public bool IsDriveEnable { get; set; }
        public int Priority { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public CloudType CloudType { get; set; } 
        public int RetentionDays { get; set; }
        public string CloudConnectionData { get; set; }
    }

    public class AddNetworkDriveModel
    {
        public string Root { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public VolumeType DriveType { get; set; }
        public NetworkDriveStorageExtraData StorageExtradata { get; set; }
        public long Size { get; set; } = 20;
    }
    /// <summary>
    /// Inherits Root, DriveType, StorageExtradata and Size, along with its default of 20, and adds
    /// only StorageType, so an update body is an add body plus the storage type.
    /// </summary>
    public class UpdateNetworkDriveModel : AddNetworkDriveModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public StorageType StorageType { get; set; }
    }

    public class NetworkDriveStorageExtraData
    {
        public Credentials Credentials { get; set; }
        public bool IsDriveEnable { get; set; }
    }
}
