/*
 * An archive job pairs a name with data holding job and task GUIDs, status text, a file path, a
 * server id, the earliest start time and extra data.
 */
using System;

namespace Dravavik.Common.Models.Common
{
    public class ArchiveJob
    {
        public string Name { get; set; }
        public ArchiveJobData Data { get; set; }
    }
    
    public class ArchiveJobExtraData
    {
        /// <summary>
        /// Typed object, so any JSON shape is accepted as it arrives.
        /// </summary>
        public object ArchiveDriveInfo { get; set; }
        public string Comments { get; set; }
    }

    public class ArchiveJobData
    {
        public Guid JobId { get; set; }
        public Guid ArchiveTaskId { get; set; }
        public string Status { get; set; }
        public string DataFilePath { get; set; }
        public string ServerId { get; set; }
        public DateTime MinArchiveStartTime { get; set; }
        public ArchiveJobExtraData ArchiveJobExtraData { get; set; }
    }
}
