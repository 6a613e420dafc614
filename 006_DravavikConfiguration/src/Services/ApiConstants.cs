using Dravavik.Configuration.Constants;

namespace Dravavik.Configuration.Services;

/// <summary>
/// The server paths under the names RulesService uses; the paths themselves stand in ConfigUrls,
/// and the callers append the ids and queries.
/// </summary>
public static class ApiConstants
{
    public const string RulesEndpoint = ConfigUrls.Rules;
    public const string UserEndpoint = ConfigUrls.Users;
    public const string VideoEndPoints = "/AppServer/api/v1/videos";
    public const string AlarmsEndPoint = ConfigUrls.NewAlarm;
    public const string BulkAlarmStateUpdate = ConfigUrls.Rules + "/bulk-state";
    public const string AlarmEventEndPoint = "/AppServer/api/v1/alarm-event";
    public const string ActiveAlarmCount = ConfigUrls.ActiveAlarmUrl;
    public const string BulkAlarmEndPoints = ConfigUrls.AddBulkAlarmUrl;
}
