using Dravavik.Common.Models.NVR;

namespace Dravavik.Dashboard.Models
{
    /// <summary>
    /// Statistics of one recorder as /nvrs/{id}/statistics returns them: bitrates per source,
    /// recording settings per source and the recording storage.
    /// </summary>
    public class CameraGrid
    {
        public List<StatisticsPayload> IncomingBitrate { get; set; }
        public List<StatisticsPayload> RecordingBitrate { get; set; }
        public List<RecordingInfo> RecordingInfo { get; set; }
        public CameraGridStorage RecordingStorage { get; set; }
    }

    /// <summary>
    /// Bitrate samples of one source (camera or recorder).
    /// </summary>
    public class StatisticsPayload
    {
        public string Id { get; set; }
        public string SourceType { get; set; }
        public Data Data { get; set; }
    }

    /// <summary>
    /// The samples of the last hour, day and week.
    /// </summary>
    public class Data
    {
        public SampleInfo Hour { get; set; }
        public SampleInfo Day { get; set; }
        public SampleInfo Week { get; set; }
    }

    /// <summary>
    /// Recording settings of one source; Key is the resource id.
    /// </summary>
    public class RecordingInfo
    {
        public string Key { get; set; }
        public RecordingInfoData Value { get; set; }
    }

    public class RecordingInfoData
    {
        public bool Enabled { get; set; }
        public List<string> Mode { get; set; }
        public DateTime? NewestRecordingTime { get; set; }
        public DateTime? OldestRecordingTime { get; set; }
        /// <summary>
        /// An xs:duration such as "P7D"; empty for first-in-first-out recording.
        /// </summary>
        public string Retention { get; set; }
        public string SourceId { get; set; }
    }

    public class CameraGridStorage
    {
        /// <summary>
        /// An xs:duration such as "P30D".
        /// </summary>
        public string ExpectedRetention { get; set; }
        public List<CameraGridVolume> Volumes { get; set; }
    }

    public class CameraGridVolume
    {
        public bool Allocated { get; set; }
        public int AllocatedSize { get; set; }
        public string StorageType { get; set; }
        public string Root { get; set; }
        public long TotalSize { get; set; }
        public long? TotalFreeSize { get; set; }
        public long UsedSize { get; set; }
    }

    /// <summary>
    /// One camera of the /devices list that the camera statistics page shows.
    /// </summary>
    public class CameraHealthDevices
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Model { get; set; }
        public Guid ParentId { get; set; }
    }
}

namespace Dravavik.Dashboard.Models
{
    /// <summary>
    /// One camera channel of a recorder in the camera statistics list.
    /// </summary>
    public class NVRDashboard
    {
        public string ChannelId { get; set; }
        public string ChannelName { get; set; }
        public Guid NvrId { get; set; }
        public string NvrName { get; set; }
        public bool Recording { get; set; }
        public string RecordingMode { get; set; }
        /// <summary>
        /// Average recording bitrate of the last hour, in kbit/s.
        /// </summary>
        public double Bitrate { get; set; }
    }
}
