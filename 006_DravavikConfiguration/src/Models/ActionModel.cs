/*
 * Describes one action as a Type string plus an ActionData bag that holds fields for many kinds of
 * action, such as email, relay, preset, tour, webhook and NVR transfer settings, so each action
 * fills only the fields its type uses. Targets pairs a target kind with a value, both as strings.
 * RuleModel keeps lists of these Action objects for its on and off actions.
 */
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Monitoring;
using System;
using System.Collections.Generic;

namespace Dravavik.Configuration.Models
{
    public class ActionData
    {
        public bool Internal { get; set; }
        public string MonitorId { get; set; }
        public string Name { get; set; }
        public bool NotifyOnScheduleUpdate { get; set; }
        public int Priotiry { get; set; }
        public Guid SourceId { get; set; }
        public List<string> SourceIds { get; set; }
        public SourceType SourceType { get; set; }
        public List<Targets> Targets { get; set; }
        public int TileNumber { get; set; }
        public string TransferToNvrId { get; set; }
        public string OriginSourceId { get; set; }
        public string OriginSourceType { get; set; }
        public List<string> To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string RelayId { get; set; }
        /// <summary>
        /// Activate and IsAlarmTrigger are nullable, so a payload can leave them unset instead of
        /// sending false.
        /// </summary>
        public bool? Activate { get; set; }
        /// <summary>
        /// Preset, TourToken, ActionPlanName and ExecuteActionPlanCommand are dynamic, so their
        /// shape is not fixed here and members used on them are bound only at run time.
        /// </summary>
        public dynamic Preset { get; set; }
        public string Seconds { get; set; }
        public string StartPlayTimeBeforeNow { get; set; }
        public dynamic TourToken { get; set; }
        public AuxCommand AuxCommand { get; set; }
        public bool? IsAlarmTrigger { get; set; }
        public Guid PartnerId { get; set; }
        public dynamic ActionPlanName { get; set; }
        public dynamic ExecuteActionPlanCommand { get; set; }
        public string WebHookUrl { get; set; }
        public int? Port { get; set; }
        public string APIKey { get; set; }

    }

    public class Action
    {
        public string Type { get; set; }
        public ActionData Data { get; set; }

    }

    public class Targets
    {
        public string TargetType { get; set; }
        public string TargetValue { get; set; }
    }
}
