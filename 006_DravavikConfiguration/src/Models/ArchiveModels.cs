/*
 * Archive task definitions and archive report rows, serialised with Newtonsoft.Json. ArchiveModel
 * nests an ArchiveCondition list of event conditions and an ArchivingResources selection of
 * sources, each with an optional time window. ArchiveReportModel reuses ArchivingResources but
 * holds its task type as a plain string and its condition as an untyped object.
 * StringEnumConverter attributes make the enum properties travel as member names rather than
 * numbers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Configuration.Models;

public class ArchiveModel
{
    public ArchiveCondition ArchiveCondition { get; set; }
    public string ArchiveConditionResourceGroupId { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public ArchiveTaskType ArchiveTaskType { get; set; }
    public ArchivingResources ArchivingResources { get; set; }
    public string Description { get; set; }
    public bool Enabled { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public ExportTaskType ExportTaskType { get; set; }

    /// <summary>
    /// With NullValueHandling.Ignore, a null Id is left out of the JSON entirely instead of being
    /// written as null.
    /// </summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public Guid? Id { get; set; }
    public string Name { get; set; }
    public int PostEvent { get; set; }
    public int PreEvent { get; set; }
    public Schedule Schedule { get; set; }
    public Guid? ServerId { get; set; }
}

public class ArchiveCondition
{
    public List<EventCondition> ArchiveConditionData { get; set; }
}

public class ArchivingResourceDatumBase
{
    public Guid SourceId { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public SourceType SourceType { get; set; }
}

public class ArchivingResourceDatum : ArchivingResourceDatumBase
{
    /// <summary>
    /// Both ends of the window are nullable, so either one can be absent from a datum.
    /// </summary>
    public DateTime? ArchiveEndTime { get; set; }
    public DateTime? ArchiveStartTime { get; set; }
    public bool DataArchivedFromAllRecordingVolumes { get; set; }
}

public class ArchivingResources
{
    /// <summary>
    /// AllResources sits beside the explicit ArchivingResourceData list, and the model does not tie
    /// the two together.
    /// </summary>
    public bool AllResources { get; set; }
    public List<ArchivingResourceDatum> ArchivingResourceData { get; set; }
}

public class ArchiveReportModel
{
    public object ArchiveCondition { get; set; }
    public string ArchiveExportTaskType { get; set; }
    public Guid ArchiveJobId { get; set; }
    public Guid ArchiveTaskId { get; set; }
    public string ArchiveTaskName { get; set; }
    public string ArchivingDriveInfo { get; set; }
    public ArchivingResources ArchivingResource { get; set; }
    public string Comments { get; set; }
    public DateTime? EndTime { get; set; }
    public string NVRIp { get; set; }
    public string NVRName { get; set; }
    public DateTime? StartTime { get; set; }
    public string Status { get; set; }
}
