/*
 * Payload shapes for rules and alarms. BaseRulePayloadModel holds a condition and two lists of
 * ActionModel, each pairing a Type string with a dynamic Data object. The classes named for
 * actions (aux command, live view, preset, tour, relay, email, URL, webhook, action plan, pause,
 * push notification) hold the fields of single actions. RulePayloadModel adds three flags, and
 * BulkAlarmRequest wraps several payloads under one BulkId, with a RequestId for each item.
 */
using System;
using System.Collections.Generic;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Alarms;

namespace Dravavik.Configuration.Models.Rules
{
    /// <summary>
    /// Models for adding Rule
    /// </summary>
    public class ActionModel
    {
        /// <summary>
        /// Action Data
        /// </summary>
        public dynamic Data { get; set; }

        /// <summary>
        /// Action Type
        /// </summary>
        public string Type { get; set; }
    }

    /// <summary>
    /// SourceId appears both here and inside AuxCommand. They are separate properties, and nothing
    /// here keeps them equal.
    /// </summary>
    public class AuxActionModel
    {
        public AuxCommand AuxCommand { get; set; }
        public string SourceId { get; set; }
    }

    public class AuxCommand
    {
        public string Command { get; set; }
        public string SourceId { get; set; }
    }

    public class AuxiliaryCommandsModel
    {
        public List<string> Commands { get; set; }
    }

    public class LiveViewActionModel
    {
        /// <summary>
        /// MonitorId and Targets are dynamic, so they accept a value of any type, and members used
        /// on them bind only at run time: a wrong member name fails then, not at compile time.
        /// </summary>
        public dynamic MonitorId { get; set; }
        public int Priotiry { get; set; }
        public string SourceId { get; set; }
        /// <summary>
        /// A single SourceId and a SourceIds list exist side by side, and neither is derived from
        /// the other.
        /// </summary>
        public List<string> SourceIds { get; set; }
        public dynamic Targets { get; set; }
        public int TileNumber { get; set; }
    }

    public class MobilePushNotificationActionModel
    {
        public string Body { get; set; }
    }

    /// <summary>
    /// Seconds is a string, so numeric text is carried as is and is not checked here.
    /// </summary>
    public class PauseActionModel
    {
        public string Seconds { get; set; }
    }

    /// <summary>
    /// ShortcutNumber is nullable, so an unset shortcut stays null rather than becoming zero.
    /// </summary>
    public class PresetsModel
    {
        public string PresetName { get; set; }
        public string PresetToken { get; set; }
        public int? ShortcutNumber { get; set; }
    }

    public class PresetTourActionModel
    {
        public string SourceId { get; set; }
        public string TourToken { get; set; }
    }

    /// <summary>
    /// RecurringTime and ShortcutNumber are nullable, while AutoStart defaults to false when unset.
    /// </summary>
    public class PresetToursModel
    {
        public bool AutoStart { get; set; }
        public string Name { get; set; }
        public List<Preset> Presets { get; set; }
        public int? RecurringTime { get; set; }
        public int? ShortcutNumber { get; set; }
        public string Token { get; set; }
    }

    public class PanTilt
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// StayTime is text, not a number, and Speed nests PanTilt with X and Y and Zoom with X only,
    /// all as doubles.
    /// </summary>
    public class Preset
    {
        public bool IsHome { get; set; }
        public Speed Speed { get; set; }
        public string StayTime { get; set; }
        public string Token { get; set; }
    }

    public class Speed
    {
        public PanTilt PanTilt { get; set; }
        public Zoom Zoom { get; set; }
    }

    public class Zoom
    {
        public double X { get; set; }
    }

    public class PtzActionModel
    {
        public string Preset { get; set; }
        public string SourceId { get; set; }
    }

    public class RelayActionModel
    {
        public bool activate { get; set; }
        public string RelayId { get; set; }
    }

    /// <summary>
    /// OnActions and OffActions are independent lists of ActionModel, and SuspensionInterval is
    /// carried as text.
    /// </summary>
    public class BaseRulePayloadModel
    {
        public List<BaseAlarmExtraData> AlarmExtraData { get; set; }
        public RuleCondition Condition { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public string Name { get; set; }
        public List<ActionModel> OffActions { get; set; }
        public List<ActionModel> OnActions { get; set; }
        public string SuspensionInterval { get; set; }
        public Guid Id { get; set; }
    }

    /// <summary>
    /// Adds three flags, and each of them is false unless set.
    /// </summary>
    public class RulePayloadModel: BaseRulePayloadModel
    {
        public bool IsAlarm { get; set; }
        public bool IsAppServerStart { get; set; }
        public bool IsRuleAddEdit { get; set; }
    }

    /// <summary>
    /// Pairs one rule payload with its own RequestId, while the enclosing BulkAlarmRequest supplies
    /// the shared BulkId.
    /// </summary>
    public class BulkRequestPayload
    {
        public RulePayloadModel Alarm { get; set; }
        public Guid RequestId { get; set; }
    }

    public class BulkAlarmRequest
    {
        public Guid BulkId { get; set; }
        public List<BulkRequestPayload> Requests { get; set; }
    }

    /// <summary>
    /// Id is a string here, while the rule payloads carry Id as a Guid.
    /// </summary>
    public class RuleResponse
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// To holds any number of recipients as strings, and Subject and Body are plain text.
    /// </summary>
    public class SendEmailActionModel
    {
        public string Body { get; set; }
        public string Subject { get; set; }
        public List<string> To { get; set; }
    }

    public class TourActionModel
    {
        public dynamic MonitorId { get; set; }
        public int Priotiry { get; set; }
        public string SourceId { get; set; }
        public dynamic Targets { get; set; }
        public int TileNumber { get; set; }
    }

    public class UrlActionModel
    {
        public bool Internal { get; set; }
        public dynamic MonitorId { get; set; }
        public string Name { get; set; }
        public bool NotifyOnScheduleUpdate { get; set; }
        public int Priotiry { get; set; }
        public string SourceId { get; set; }
        public string SourceType { get; set; }
        public dynamic Targets { get; set; }
        public int TileNumber { get; set; }
    }

    /// <summary>
    /// Several fields are dynamic or List&lt;dynamic&gt;, so their types are decided by the data at
    /// run time. CreationDate and UpdateDate are non-nullable DateTime and hold DateTime.MinValue
    /// when unset.
    /// </summary>
    public class UserModel
    {
        public dynamic AccountExpirationDate { get; set; }
        public List<string> AuthorizationRoleIds { get; set; }
        public List<dynamic> Contacts { get; set; }
        public DateTime CreationDate { get; set; }
        public Credentials Credentials { get; set; }
        public string Description { get; set; }
        public bool EnforceComplexPassword { get; set; }
        public string FirstName { get; set; }
        public string Id { get; set; }
        public bool IsComplexPwd { get; set; }
        public string LastName { get; set; }
        public dynamic PasswordChangePeriod { get; set; }
        public dynamic PasswordMustChange { get; set; }
        public DateTime UpdateDate { get; set; }
        public List<dynamic> UserGroupIds { get; set; }
    }

    public class VAXActionPlanModel
    {
        public string ActionPlanName { get; set; }
        public ExecuteActionPlanCommand ExecuteActionPlanCommand { get; set; }
        public string PartnerId { get; set; }
        public string SourceId { get; set; }
    }
    /// <summary>
    /// Wraps a single int Id for the action plan command.
    /// </summary>
    public class ExecuteActionPlanCommand
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// MonitorId is a string here, unlike the dynamic MonitorId of the live view, tour and URL
    /// models, and Targets may be null.
    /// </summary>
    public class ViewActionModel
    {
        public string MonitorId { get; set; }
        public string SourceId { get; set; }
        public dynamic? Targets { get; set; }
    }
    public class WebHookActionModel
    {
        public string WebHookUrl { get; set; }
        public int Port { get; set; }
        public string APIKey { get; set; }
    }
}
