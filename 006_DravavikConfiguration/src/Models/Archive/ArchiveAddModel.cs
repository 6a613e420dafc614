/*
 * Creation payload for an archive task, serialized with Newtonsoft.Json. The two properties marked
 * with StringEnumConverter are written and read as enum names rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dravavik.Configuration.Models.Rules;

namespace Dravavik.Configuration.Models.Archive;

public class ArchiveAddModel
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
	public ScheduleArchiveAdd Schedule { get; set; }
	public Guid? ServerId { get; set; }
	public int PostEvent { get; set; }
	public int PreEvent { get; set; }
}

public class ScheduleArchiveAdd
{
	public string Name { get; set; }
	public List<SchedulePeriodBase> Periods { get; set; }

	/// <summary>
	/// A new schedule is Weekly unless Type is assigned or given in the input.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public ScheduleType Type { get; set; } = ScheduleType.Weekly;
}
