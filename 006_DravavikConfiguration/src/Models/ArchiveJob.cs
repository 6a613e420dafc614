/*
 * Plain data classes for an archive job. ArchiveJob pairs a name with ArchiveJobData, which holds
 * the job and task ids, status, server id, data file path and earliest start time. ArchiveJobData
 * can also hold optional extra data with untyped drive info and comments.
 */
using System;
#pragma warning disable CS8618, CS8625

namespace Dravavik.Configuration.Models;

public class ArchiveJobExtraData
{
    public object? ArchiveDriveInfo { get; set; }

    public string? Comments { get; set; }
}

public class ArchiveJobData
{
    public Guid JobId { get; set; }

    public Guid ArchiveTaskId { get; set; }

    public string Status { get; set; }

    public string? DataFilePath { get; set; }

    public string ServerId { get; set; }

    public DateTime MinArchiveStartTime { get; set; }

    public ArchiveJobExtraData? ArchiveJobExtraData { get; set; }
}

public class ArchiveJob
{
    public string Name { get; set; }

    public ArchiveJobData Data { get; set; }
}
