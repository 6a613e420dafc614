/*
 * JSON model of an alarm rule. AlarmSearchModel carries the rule's identity and flags, a
 * RuleCondition tree, and lists of on and off actions. Each action pairs a Type string with a
 * shared Data payload. Operator and Scope travel as enum names, and the display-text fields on
 * conditions stay out of JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Monitoring;
using System;
using System.Collections.Generic;

namespace Dravavik.Common.Models.Alarms
{
    public class AlarmSearchModel
    {
        public List<AlarmExtraData>? AlarmExtraData { get; set; }
        public RuleCondition Condition { get; set; }
        public object? Description { get; set; }
        public bool Enabled { get; set; }
        public string Id { get; set; }
        public bool IsAlarm { get; set; }
        public bool IsAppServerStart { get; set; }
        public bool IsRuleAddEdit { get; set; }
        public string Name { get; set; }
        public List<OffAction>? OffActions { get; set; }
        public List<OnAction>? OnActions { get; set; }
        public string? SuspensionInterval { get; set; }
    }
    /// <summary>
    /// A condition can hold child conditions in Conditions, so a rule's condition forms a tree of
    /// any depth.
    /// </summary>
    public class RuleCondition
    {
        public string MemberName { get; set; }
        /// <summary>
        /// StringEnumConverter writes and reads the enum member name, so renaming an Operator
        /// member changes the JSON it matches.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Operator Operator { get; set; }
        /// <summary>
        /// The null! initializers only set null as the start value, so both members are null until
        /// JSON or code fills them.
        /// </summary>
        public string? TargetValue { get; set; } = null!;
        public List<RuleCondition>? Conditions { get; set; } = null!;
        [JsonConverter(typeof(StringEnumConverter))]
        public Scope Scope { get; set; }
        /// <summary>
        /// The three display-text properties are ignored by the serializer, so they exist only in
        /// memory and are null after reading JSON.
        /// </summary>
        [JsonIgnore]
        public string NameDisplayText { get; set; }
        [JsonIgnore]
        public string SelectedRuleDisplayText { get; set; }
        [JsonIgnore]
        public string SelectedValueDisplayText { get; set; }
    }

    /// <summary>
    /// OffAction and OnAction have the same shape: a Type string plus a Data payload.
    /// </summary>
    public class OffAction
    {
        public string? Type { get; set; }
        public Data? Data { get; set; }
    }

    public class OnAction
    {
        public string? Type { get; set; }
        public Data? Data { get; set; }
    }

    /// <summary>
    /// Payload shared by every on and off action. Its members span several kinds of action, and any
    /// member absent from the JSON keeps its default value.
    /// </summary>
    public class Data
    {
        public bool Internal { get; set; }
        public string MonitorId { get; set; }
        public string? Name { get; set; }
        public bool NotifyOnScheduleUpdate { get; set; }
        public int Priotiry { get; set; }
        public Guid SourceId { get; set; }
        public List<string>? SourceIds { get; set; } = null!;
        public SourceType SourceType { get; set; }
        public List<object>? Targets { get; set; } = null!;
        public int TileNumber { get; set; }
        /// <summary>
        /// Although declared non-nullable, these members start as null through null!, so code
        /// reading them must allow for null when the JSON omits them.
        /// </summary>
        public string TransferToNvrId { get; set; } = null!;
        public string? OriginSourceId { get; set; }
        public string? OriginSourceType { get; set; }
        public List<string> To { get; set; } = null!;
        public string? Subject { get; set; }
        public string Body { get; set; }
        public string RelayId { get; set; }
        public bool? Activate { get; set; }
        public object? Preset { get; set; }
        public string Seconds { get; set; }
        public string? StartPlayTimeBeforeNow { get; set; }
        public object? TourToken { get; set; }
        public AuxCommand AuxCommand { get; set; }
        /// <summary>
        /// Nullable members initialized with null! simply start as null; Port and IsAlarmTrigger
        /// stay null unless the JSON supplies them.
        /// </summary>
        public bool? IsAlarmTrigger { get; set; } = null!;
        public Guid PartnerId { get; set; }
        public object? ActionPlanName { get; set; }
        public object? ExecuteActionPlanCommand { get; set; }
        public string WebHookUrl { get; set; } = null!;
        public int? Port { get; set; } = null!;
        public string APIKey { get; set; } = null!;
    }
}
