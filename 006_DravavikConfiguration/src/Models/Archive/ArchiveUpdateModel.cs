/*
 * Update payload for an archive task. ArchiveUpdateModel repeats the creation fields and adds
 * ArchiveConditionResourceGroupId, and ScheduleArchive adds Id and Enabled to the schedule.
 * Properties marked with StringEnumConverter serialize as enum names, and ScheduleArchive.Type
 * starts as Weekly.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dravavik.Configuration.Models.Rules;

namespace Dravavik.Configuration.Models.Archive;

public class ArchiveUpdateModel
{
	public ArchivingUpdateResources ArchivingResources { get; set; }
	public ArchiveCondition ArchiveCondition { get; set; }
	[JsonConverter(typeof(StringEnumConverter))]
	public ArchiveTaskType ArchiveTaskType { get; set; }
	public string Description { get; set; }
	public bool Enabled { get; set; }
	[JsonConverter(typeof(StringEnumConverter))]
	public ExportTaskType ExportTaskType { get; set; }
	public string Name { get; set; }
	public ScheduleArchive Schedule { get; set; }
	public Guid? ServerId { get; set; }
	public int PostEvent { get; set; }
	public int PreEvent { get; set; }
	public string ArchiveConditionResourceGroupId { get; set; }
}

public class ScheduleArchive
{
	public string Name { get; set; }
	public List<SchedulePeriodBase> Periods { get; set; }

	[JsonConverter(typeof(StringEnumConverter))]
	public ScheduleType Type { get; set; } = ScheduleType.Weekly;
	public string Id { get; set; }
	public bool Enabled { get; set; }
}

/// <summary>
/// ArchiveAddModel uses this type as well. It holds an AllResources flag beside the per-resource
/// list, and that list stays null unless assigned.
/// </summary>
public class ArchivingUpdateResources
{
	public bool AllResources { get; set; }
	public List<ArchivingResourceDatumBase> ArchivingResourceData { get; set; }
}
