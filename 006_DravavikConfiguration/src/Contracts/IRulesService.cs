/*
 * Declares the asynchronous server calls behind the rule and alarm editors: reading, adding,
 * updating and deleting rules and alarms, plus the lookups their forms need (users, presets,
 * preset tours, auxiliary commands, active alarms). Adds return a RuleResponse, most updates and
 * deletes a bool, and the many-alarm delete an ErrorModel.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Rules;

namespace Dravavik.Configuration.Contracts
{
    /// <summary>
    /// Rules and alarms API of the configuration module, implemented by RulesService.
    /// </summary>
    public interface IRulesService
    {
        Task<List<RuleModel>> GetRules();
        Task<bool> UpdateRules(BaseRulePayloadModel ruleModel);
        Task<RuleResponse> AddRules(BaseRulePayloadModel ruleModel);
        Task<List<UserModel>> GetUsers();
        Task<List<PresetsModel>> GetPresets(string id);
        /// <summary>
        /// The token lets a caller abandon a preset-tour lookup; it is the only call here that
        /// takes one.
        /// </summary>
        Task<List<PresetToursModel>> GetPtz(string id, CancellationToken cts);
        Task<AuxiliaryCommandsModel> GetAuxiliaryCommands(string id);
        Task<bool> UpdateAlarms(RulePayloadModel ruleModel);
        Task<bool> BulkAlarmStateUpdate(List<string> alarmIds, bool state);
        Task<RuleResponse> AddAlarms(RulePayloadModel ruleModel);
        Task<bool> DeleteRules(string Id);
        Task<bool> DeleteAlarms(string Id);
        Task<ErrorModel> DeleteManyAlarm(string[] Ids);
        Task<RuleModel> GetRuleById(string id);
        Task<List<ActiveAlarm>> GetActiveAlarmCount(string id);
        Task<bool> AddBulkAlarms(BulkAlarmRequest requestPayload);
    }
}
