/*
 * Schedule is the full form, with Id, parent, fixed flag and next trigger time. ScheduleModel
 * carries a subset of those fields, and ScheduleResponse returns just an Id. Each period has a
 * name, a cron expression, a duration string and an interval with a start time and optional repeat
 * count.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Dravavik.Configuration.Models;

public class Schedule
{
    public string Description { get; set; }
    public bool Enabled { get; set; }
    public bool Fixed { get; set; }
    public string Id { get; set; }
    public string Name { get; set; }
    public DateTime? NextTimeTrigger { get; set; }
    public string ParentId { get; set; }
    public List<SchedulePeriod> Periods { get; set; }

    /// <summary>
    /// ScheduleParentType and Type serialize as enum names through StringEnumConverter, not as
    /// numbers.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public ScheduleParentType ScheduleParentType { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public ScheduleType Type { get; set; }
}

public class SchedulePeriodBase
{
    public string Duration { get; set; }
    public string Name { get; set; }
    public string ScheduleCron { get; set; }
}

public class SchedulePeriod : SchedulePeriodBase
{
    public ScheduleInterval ScheduleInterval { get; set; }
}

public class ScheduleInterval
{
    public string Interval { get; set; }
    /// <summary>
    /// RepeatCount is nullable, so it may be omitted. StartTime is not nullable and stays
    /// DateTime.MinValue if never set.
    /// </summary>
    public int? RepeatCount { get; set; }
    public DateTime StartTime { get; set; }
}

public class ScheduleModel
{
    public string Name { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public ScheduleType Type { get; set; }

    public List<SchedulePeriod> Periods { get; set; }
    public bool Enabled { get; set; }
    public string Description { get; set; }
}

public class ScheduleResponse
{
    public string Id { get; set; }
}
