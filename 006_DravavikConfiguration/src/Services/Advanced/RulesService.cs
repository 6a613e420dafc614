using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.App;
using Dravavik.Configuration.Contracts;
using Dravavik.Configuration.Models;
using Dravavik.Configuration.Models.Rules;

namespace Dravavik.Configuration.Services.Advanced;

/// <summary>
/// This class implemets a service to act on the APIs requesting data.
/// </summary>
public class RulesService(IWebApiClient webApiClient) : IRulesService
{
    readonly IWebApiClient _webApiClient = webApiClient;

    /// <summary>
    /// This Method gives the list of the rules present on the give server.
    /// </summary>
    /// <returns>List of Rules basically system schedule</returns>
    public async Task<List<RuleModel>> GetRules()
    {
        const string endpoint = $"{ApiConstants.RulesEndpoint}";
        return await _webApiClient.GetAsync<List<RuleModel>>(endpoint, CancellationToken.None);
    }

    /// <summary>
    /// Puts the payload to the rules endpoint addressed by its own Id, so the Id must be set before
    /// calling; a null Id yields a trailing slash and targets no single rule.
    /// </summary>
    public async Task<bool> UpdateRules(BaseRulePayloadModel ruleModel)
    {
        var endpoint = $"{ApiConstants.RulesEndpoint}/{ruleModel.Id}";
        return await _webApiClient.PutAsync<BaseRulePayloadModel>(endpoint, ruleModel, CancellationToken.None);
    }
    /// <summary>
    ///  Method to add Rules.
    /// </summary>
    /// <returns>RuleResponse</returns>
    public async Task<RuleResponse> AddRules(BaseRulePayloadModel ruleModel)
    {
        // Posts to the bare rules endpoint; the server assigns the identity and returns it in the
        // RuleResponse.
        var endPoint = ApiConstants.RulesEndpoint;
        return await _webApiClient.PostAsync<RuleResponse, BaseRulePayloadModel>(endPoint, ruleModel, CancellationToken.None, false);
    }

    /// <summary>
    ///  Method to get  list of users from the given server.
    /// </summary>
    /// <returns>UserModel</returns>
    public async Task<List<UserModel>> GetUsers()
    {
        string endPoint = ApiConstants.UserEndpoint;
        return await _webApiClient.GetAsync<List<UserModel>>(endPoint, CancellationToken.None);
    }

    /// <summary>
    ///  Method to get list of presets based on the camera id passed from the given server.
    /// </summary>
    /// <returns>List<PresetsModel></returns>
    public async Task<List<PresetsModel>> GetPresets(string id)
    {
        // The camera id is placed in the path unescaped, so it must already be URL-safe.
        var endPoint = $"{ApiConstants.VideoEndPoints}/{id}/ptz/presets";
        return await _webApiClient.GetAsync<List<PresetsModel>>(endPoint, CancellationToken.None);
    }

    /// <summary>
    ///  Method to get list of presets tour based on the camera id passed from the given server.
    /// </summary>
    /// <returns>List<PresetToursModel></returns>
    public async Task<List<PresetToursModel>> GetPtz(string id, CancellationToken cts)
    {
        var endPoint = $"{ApiConstants.VideoEndPoints}/{id}/ptz/preset-tours";
        return await _webApiClient.GetAsync<List<PresetToursModel>>(endPoint, cts);
    }
    public async Task<AuxiliaryCommandsModel> GetAuxiliaryCommands(string id)
    {
        var endPoint = $"{ApiConstants.VideoEndPoints}/{id}/auxiliary-command";
        return await _webApiClient.GetAsync<AuxiliaryCommandsModel>(endPoint, CancellationToken.None);
    }

    /// <summary>
    ///  Method to update the already added alarm rule.
    /// </summary>
    /// <returns>bool</returns>
    public async Task<bool> UpdateAlarms(RulePayloadModel ruleModel)
    {
        var endPoint = $"{ApiConstants.AlarmsEndPoint}/{ruleModel.Id}";
        return await _webApiClient.PutAsync<RulePayloadModel>(endPoint, ruleModel, CancellationToken.None);
    }

    /// <summary>
    /// Enables or disables every listed alarm in one request; the state travels in the query
    /// string, the ids in the body.
    /// </summary>
    public async Task<bool> BulkAlarmStateUpdate(List<string> alarmIds, bool state)
    {
        // A bool interpolates as "True" or "False", so the server must accept that capitalisation.
        var endPoint = $"{ApiConstants.BulkAlarmStateUpdate}?enabled={state}";
        return await _webApiClient.PatchAsync<List<string>>(endPoint, alarmIds, CancellationToken.None);
    }

    /// <summary>
    ///  Method to add an alarm rule.
    /// </summary>
    /// <returns>RuleResponse</returns>
    public async Task<RuleResponse> AddAlarms(RulePayloadModel ruleModel)
    {
        var endPoint = ApiConstants.AlarmsEndPoint;
        return await _webApiClient.PostAsync<RuleResponse, RulePayloadModel>(endPoint, ruleModel, CancellationToken.None, false);
    }

    /// <summary>
    ///  Method to delete a rule based on the rule Id.
    /// </summary>
    /// <returns>bool</returns>
    public async Task<bool> DeleteRules(string Id)
    {
        string endPoint = ApiConstants.RulesEndpoint + "/" + Id;
        return await _webApiClient.DeleteAsync(endPoint, CancellationToken.None);
    }

    public async Task<bool> DeleteAlarms(string Id)
    {
        var endPoint = $"{ApiConstants.AlarmsEndPoint}/{Id}";
        return await _webApiClient.DeleteAsync(endPoint, CancellationToken.None);
    }

    /// <summary>
    /// Goes through the alarm event endpoint rather than the alarm rules endpoint, and returns an
    /// error model instead of a bool so partial failures can be reported.
    /// </summary>
    public async Task<ErrorModel> DeleteManyAlarm(string[] Ids)
    {
        var endPoint = $"{ApiConstants.AlarmEventEndPoint}/delete-many";
        return await _webApiClient.DeleteAsync<ErrorModel, string[]>(endPoint, Ids, CancellationToken.None, false);

    }

    /// <summary>
    ///   Method to call the API to get rule data
    /// </summary>
    /// <returns>RuleModel</returns>
    public async Task<RuleModel> GetRuleById(string id)
    {
        string endPoint = ApiConstants.RulesEndpoint + "/" + id;
        return await _webApiClient.GetAsync<RuleModel>(endPoint, CancellationToken.None);
    }

    /// <summary>
    /// The server takes a list of ids, so the single id is wrapped in a one-element array and the
    /// result may still hold several entries.
    /// </summary>
    public async Task<List<ActiveAlarm>> GetActiveAlarmCount(string id)
    {
        string endPoint = ApiConstants.ActiveAlarmCount;
        return await _webApiClient.PostAsync<List<ActiveAlarm>, List<string>>(endPoint, [id], CancellationToken.None, false);
    }

    /// <summary>
    /// Creates many alarms in one post; only success or failure comes back, not the new ids.
    /// </summary>
    public async Task<bool> AddBulkAlarms(BulkAlarmRequest requestPayload)
    {
        var endPoint = ApiConstants.BulkAlarmEndPoints;
        return await _webApiClient.PostAsync<BulkAlarmRequest>(endPoint, requestPayload, CancellationToken.None);
    }
}
