/*
 * Models an archive job as a name plus a data record holding job and task Guids, a status string,
 * a file path, a server id, the earliest start time and extra comments.
 */
using System;
using System.Net.Sockets;

namespace Dravavik.Dashboard.Models
{
    public class ArchiveJobExtraData
    {
        /// <summary>
        /// Typed as object, so any drive-info shape can be stored.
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

    public class ArchiveJob
    {
        public string Name { get; set; }

        public ArchiveJobData Data { get; set; }
    }
}
