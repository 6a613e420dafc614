/*
 * Shapes one statistics snapshot for an NVR, together with display fields for a list row. Bitrate
 * and motion series are lists of RecordingBitrateInfo. Each one pairs a source Id and SourceType
 * with SampleData, which holds one SampleInfo for each of the hour, day and week windows, with an
 * average and its raw samples. RecordingInfo entries pair a string key with the recording state of
 * one source. Every constructor is empty, so each list and nested object stays null until
 * deserialization or caller code sets it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Dravavik.Common.Models.NVR
{
    public class NvrStatistics
    {
        public List<RecordingBitrateInfo> IncomingBitrate { get; set; }
        public List<RecordingBitrateInfo> MotionPercentage { get; set; }
        public SampleData OutgoingBitrate { get; set; }
        public List<RecordingBitrateInfo> RecordingBitrate { get; set; }
        public List<RecordingInfo> RecordingInfo { get; set; }
        public RecordingStorage RecordingStorage { get; set; }
        public DateTime SampleTime { get; set; }
        public List<DateTime> UpTimeUtc { get; set; }
        public string NVR { get; set; }
        public long AllocatedSize { get; set; }
        public long AvailableSize { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string AssignedChannels { get; set; }
        public string LastUptime { get; set; }
        /// <summary>
        /// The UI can bind to this command to open the device; it is not part of the snapshot data
        /// and is null unless assigned.
        /// </summary>
        public ICommand NavigateToDeviceCommand { get; set; }
        public Guid NvrId { get; set; }
        public NvrStatistics()
        {
        }
    }

    public class RecordingInfo
    {
        public string Key { get; set; }
        public RecordingInfoValue Value { get; set; }

        public RecordingInfo()
        {
        }
    }

    public class RecordingInfoValue
    {
        public bool Enabled { get; set; }
        public List<string> Mode { get; set; }
        public DateTime? NewestRecordingTime { get; set; }
        public DateTime? OldestRecordingTime { get; set; }
        public string Retention { get; set; }
        public Guid SourceId { get; set; }

        public RecordingInfoValue()
        {
        }
    }

    public class RecordingBitrateInfo
    {
        public SampleData Data { get; set; }
        public Guid Id { get; set; }
        public SourceTypes SourceType { get; set; }

        public RecordingBitrateInfo()
        {
        }
    }

    public class SampleData
    {
        public SampleInfo Day { get; set; }
        public SampleInfo Hour { get; set; }
        public SampleInfo Week { get; set; }

        public SampleData()
        {
        }
    }

    public class SampleInfo
    {
        public double Average { get; set; }
        /// <summary>
        /// Raw sample values for the window, stored as float while Average is a double.
        /// </summary>
        public List<float> Sampels { get; set; }

        public SampleInfo()
        {
        }
    }
}
