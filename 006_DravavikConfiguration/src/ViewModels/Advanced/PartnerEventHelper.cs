/*
 * Builds the partner-integration event choices shown for rules and turns a chosen group and event
 * into resource items. GetIpEventGroupList produces fixed groups for license plate recognition,
 * access control and facial recognition, enabled by license flags from the authorization service.
 * GetResourceList matches the selected group by Title against the IPResourceTypes constants,
 * filters resources by type and maps each match through GetResourceItem, narrowing specific LPR
 * partners by the partner name GetPartnerName resolves.
 */
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Partners;
using Dravavik.Common.UI.ViewModels;
using Dravavik.Configuration.ViewModels.Resources;
using Dravavik.Common.Contracts;

namespace Dravavik.Configuration.ViewModels.Advanced;

public static class PartnerEventHelper
{
    /// <summary>
    /// Returns a new list on every call; the group Title values are what GetResourceList switches
    /// on, so changing them breaks that lookup.
    /// </summary>
    public static List<RuleEventGroupModel> GetIpEventGroupList(IAuthZService authZService)
    {
        var neuralLabsAllowed = authZService.LicAllowIntegrationPartnerLPR_NeuralLabs;
        var valnebexLprAllowed = authZService.LicAllowIntegrationPartnerValnebexLPR;
        var accessControlAllowed = authZService.LicAllowVAXAccessControl;
        var facialRecognitionAllowed = authZService.LicAllowIntegrationPartnerFR;

        return
        [
            new RuleEventGroupModel
            {
                // The group is enabled when either LPR partner is licensed; each partner item
                // follows only its own flag.
                Title = IPResourceTypes.LPR,
                Value = IPResourceTypes.LPR,
                Type = "LPRTypeEvent",
                Enabled = neuralLabsAllowed || valnebexLprAllowed,
                Items =
                [
                    new RuleEventModel
                    {
                        // Type equals IPResourceTypes.All here, which is the test GetResourceList
                        // uses to return every camera and station instead of filtering by partner.
                        Title = IPResourceTypes.All,
                        Type = IPResourceTypes.All,
                        Value = IPResourceTypes.All,
                        IsEnabled = neuralLabsAllowed || valnebexLprAllowed
                    },
                    new RuleEventModel 
                    { 
                        Title = "Neural Labs", 
                        Type = "LPR", 
                        Value = IPResourceTypes.NeuralServer, 
                        IsEnabled = neuralLabsAllowed 
                    },
                    new()
                    {
                        Title = "Valnebex LPR",
                        Type = "LPR",
                        Value = IPResourceTypes.ValnebexLPR,
                        IsEnabled = valnebexLprAllowed
                    }
                ]
            },
            new RuleEventGroupModel
            {
                Title = IPResourceTypes.AccessControl,
                Value = "AccessControl",
                Type = "AccessControlTypeEvent",
                Enabled = accessControlAllowed,
                Items =
                [
                    new RuleEventModel
                    {
                        Title = "All",
                        Type = "AccessControl",
                        Value = IPResourceTypes.All,
                        IsEnabled = accessControlAllowed
                    },
                    new RuleEventModel
                    {
                        Title = "VAX",
                        Type = "AccessControl",
                        Value = IPResourceTypes.VAXAccessControl,
                        IsEnabled = accessControlAllowed
                    }
                ]
            },
            new RuleEventGroupModel
            {
                Title = IPResourceTypes.FacialRecognition,
                Value = "FacialRecognition",
                Type = "FacialRecognitionEvent",
                Enabled = facialRecognitionAllowed,
                Items =
                [
                    new RuleEventModel
                    {
                        // This All entry stays disabled regardless of the license flag; only the
                        // Aureus Insights entry follows it.
                        Title = IPResourceTypes.All,
                        Type = "FacialRecognition",
                        Value = IPResourceTypes.All,
                        IsEnabled = false
                    },
                    new RuleEventModel
                    {
                        Title = "Aureus Insights",
                        Type = "FacialRecognition",
                        Value = "AureusInsights",
                        IsEnabled = facialRecognitionAllowed
                    }
                ]
            }
        ];
    }

    /// <summary>
    /// EventType and ConditionEventType receive the same value; the name falls back to Name only
    /// when DisplayName is null, so an empty DisplayName is kept.
    /// </summary>
    public static ResourceItem GetResourceItem(ResourceVm resourceVm, string title, EventType eventType) =>
        new()
        {
            ResourceId = resourceVm.Id,
            EventName = title,
            EventType = eventType,
            ConditionEventType = eventType,
            SourceType = SourceType.IpAddress,
            Name = resourceVm.DisplayName ?? resourceVm.Name
        };

    /// <summary>
    /// Returns an empty list when resources or the group is null or the group Title matches none of
    /// the three constants. Example: group LPR with event Type not All and Title "Neural Labs"
    /// keeps only IP cameras and stations whose device maps to a partner named "Neural Labs".
    /// </summary>
    public static List<ResourceItem> GetResourceList(List<ExternalPartner> externalPartnerList, List<ResourceVm>? resources, RuleEventGroupModel ruleEventGroup, RuleEventModel ruleEvent)
    {
        if (resources == null)
            return [];

        // The type pattern on a null-conditional ResourceModel is false for null models, so the
        // later ResourceModel.DeviceId access only sees non-null models.
        return ruleEventGroup?.Title switch
        {
            IPResourceTypes.LPR => ruleEvent.Type == IPResourceTypes.All
                ? [.. resources.Where(x => x.ResourceModel?.ResourceType is ResourceType.IPCamera or ResourceType.IPStation).Select(v => GetResourceItem(v, ruleEvent.Title, EventType.PartnerLprMatchEvent))]
                : [.. resources.Where(x => x.ResourceModel?.ResourceType is ResourceType.IPCamera or ResourceType.IPStation)
                    .Where(v => GetPartnerName(externalPartnerList, v.ResourceModel.DeviceId.ToString()) == ruleEvent.Title)
                    .Select(v => GetResourceItem(v, ruleEvent.Title, EventType.PartnerLprMatchEvent))],
            IPResourceTypes.AccessControl => [.. resources.Where(r => r.ResourceModel?.ResourceType is ResourceType.AccessControlPanel).Select(v => GetResourceItem(v, ruleEvent.Title, EventType.PartnerAccessControlEvent))],
            IPResourceTypes.FacialRecognition => [.. resources.Where(r => r.ResourceModel?.ResourceType is ResourceType.NVR).Select(v => GetResourceItem(v, ruleEvent.Title, EventType.PartnerFacialRecognitionEvent))],
            _ => []
        };
    }

    /// <summary>
    /// Compares the string form of each partner device Id with DeviceId; the first match wins on
    /// duplicates, and null comes back when nothing matches or the match has no partner.
    /// </summary>
    private static string? GetPartnerName(List<ExternalPartner> externalPartnerList, string DeviceId)
    {
        var device = externalPartnerList.FirstOrDefault(v => v.PartnerDevice?.Id.ToString() == DeviceId);
        return device?.Partner?.Name;
    }

    /// <summary>
    /// Shared strings for group titles, item values and the switch in GetResourceList, whose case
    /// labels need compile-time constants.
    /// </summary>
    public class IPResourceTypes
    {
        public const string AccessControl = "Access Control";
        public const string All = "All";
        public const string FacialRecognition = "Facial Recognition";
        public const string LPR = "LPR";
        public const string LPRNeural = "LPRNeural";
        public const string NeuralServer = "NeuralServer";
        public const string VAXAccessControl = "VAXAccessControl";
        public const string ValnebexLPR = "ValnebexLPR";
    }
}
