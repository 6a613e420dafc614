/*
 * Data shapes for backups and restores, serialised with Newtonsoft.Json. BackupModel holds the
 * backup settings plus status fields such as last result and next scheduled run. SaveBackupModel
 * is the writable subset, with a simpler schedule made of an interval string and a start time.
 * BackupInfo lists per-server Server entries with error codes. The payload types pair a backup id
 * with a system id for restores, a NAS path with credentials for connection tests, and a backup
 * with a Target for ReplaceNvrPayload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;

namespace Dravavik.Configuration.Models;

public class BackupModel
{
    public bool BackupPartnerFiles { get; set; }
    public bool BackupProcedureFiles { get; set; }
    public Credentials Credentials { get; set; }
    public string CustomerBackupPath { get; set; }
    public string DefaultBackupPath { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public DriveType DriveType { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public LastBackupSuccess LastBackupSuccess { get; set; }
    public DateTime? LastBackupTime { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public LocationType LocationType { get; set; }
    public DateTime? NextScheduledBackup { get; set; }
    public string ScheduleCron { get; set; }
    /// <summary>
    /// This type differs from SaveBackupModel's SaveScheduleInterval, which has only Interval and
    /// StartTime.
    /// </summary>
    public ScheduleInterval ScheduleInterval { get; set; }
}

public class SaveBackupModel
{
    public bool BackupPartnerFiles { get; set; }
    public bool BackupProcedureFiles { get; set; }
    public Credentials Credentials { get; set; }
    public string CustomerBackupPath { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public DriveType DriveType { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public LocationType LocationType { get; set; }

    public SaveScheduleInterval ScheduleInterval { get; set; }
}

public class SaveScheduleInterval
{
    public string Interval { get; set; }
    /// <summary>
    /// StartTime is a non-nullable DateTime, so an omitted value deserialises as DateTime.MinValue.
    /// </summary>
    public DateTime StartTime { get; set; }
}

public class BackupInfo
{
    public string BackupId { get; set; }
    public string Description { get; set; }
    public int ErrorCode { get; set; }
    public string ErrorMessage { get; set; }
    public string Name { get; set; }
    public List<Server> Servers { get; set; }
    /// <summary>
    /// Success is a string here, while ErrorCode is an int and BackupModel.LastBackupSuccess is an
    /// enum.
    /// </summary>
    public string Success { get; set; }
    public DateTime Time { get; set; }
    public VersionInfo Version { get; set; }
}

public class Server
{
    public int ErrorCode { get; set; }
    public string ErrorMessage { get; set; }
    public bool HasBackup { get; set; }
    /// <summary>
    /// The original and current host and name are kept side by side as separate strings.
    /// </summary>
    public string OriginalServerHost { get; set; }
    public string OriginalServerName { get; set; }
    public string ServerHost { get; set; }
    public string ServerId { get; set; }
    public string ServerName { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public AppliedServerType ServerType { get; set; }
    public string SystemUniqueId { get; set; }
}

public class DriveInfoModel
{
    /// <summary>
    /// AvailableFreeSpace, TotalFreeSpace and TotalSize mirror the like-named System.IO.DriveInfo
    /// properties, and RequiredFreeSpace has no counterpart there.
    /// </summary>
    public long AvailableFreeSpace { get; set; }
    public string DriveFormat { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public DriveType DriveType { get; set; }
    public bool IsReady { get; set; }
    public string Name { get; set; }
    public long RequiredFreeSpace { get; set; }
    public long TotalFreeSpace { get; set; }
    public long TotalSize { get; set; }
    public string VolumeLabel { get; set; }
}

public class FolderInfo
{
    public string FullPath { get; set; }
    public string Name { get; set; }
}

public class RestoreAppServerPayload
{
    public string BackupId { get; set; }
    public string SystemUniqueId { get; set; }
}

public class BackupTestConnectionPayload
{
    public string NasPath { get; set; }
    public Credentials Credentials { get; set; }
}

public class ReplaceNvrPayload
{
    /// <summary>
    /// BackedupNVR reuses RestoreAppServerPayload, so the source is named by BackupId and
    /// SystemUniqueId.
    /// </summary>
    public RestoreAppServerPayload BackedupNVR { get; set; }
    public Target Target { get; set; }
}

public class Target
{
    public Credentials Credentials { get; set; }
    public EndPoint EndPoint { get; set; }
}
