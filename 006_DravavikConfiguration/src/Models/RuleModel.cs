/*
 * A rule combines a condition, alarm extra data, separate on and off action lists, flags and a
 * suspension interval kept as a string.
 */
using Dravavik.Common.Models.Alarms;
using System;
using System.Collections.Generic;

namespace Dravavik.Configuration.Models;

public class RuleModel
{
    public List<AlarmExtraData> AlarmExtraData { get; set; }
    public RuleCondition Condition { get; set; }
    public string Description { get; set; }
    public bool Enabled { get; set; }
    public Guid Id { get; set; }
    public bool IsAlarm { get; set; }
    public bool IsAppServerStart { get; set; }
    public bool IsRuleAddEdit { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Action here resolves to this namespace's Action class, not the Common one that
    /// ProcedureModel names explicitly.
    /// </summary>
    public List<Action> OffActions { get; set; }
    public List<Action> OnActions { get; set; }
    public string SuspensionInterval { get; set; }
}
