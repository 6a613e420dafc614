/*
 * Declares the alarm contract: a pair of calls to load and clear held resources, two observable
 * streams for subscribers, and async queries and actions on alarms. Results arrive through Task or
 * IObservable, so no member here returns synchronously except GetImageUrl.
 */
using System.Reactive;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Resources;

namespace Dravavik.Common.Contracts;

public interface IAlarmService
{
    Task LoadResources();
    void ClearResources();

    IObservable<List<AlarmSearchModel>> CachedAlarms { get; }
    IObservable<object> AlarmUpdateStream { get; }
    
    Task<ResponseModel<AlarmDetailsPayload, ErrorModel>> GetAlarmDetails(AlarmDetailsQuery query);
    Task<AlarmHistoryPayloads[]> GetAlarmHistory(AlarmHistoryQuery query);
    /// <summary>
    /// Because of params, callers can pass one query, several, or none, and get a single bool back.
    /// </summary>
    Task<bool> ExecuteAlarmAction(params AssignToQuery[] query);
    Task<AssignToPayLoad[]> GetAssignToPayLoads(List<string> data, bool isActiveDirectory);
    Task<AlarmAdditionalInfo[]> GetAdditionInformation(AlarmAdditionalInfoQuery data);
    
    Task DownloadProcedure(string fileId, string fileName, string destinationFolderPath = "");
    Task<AlarmProcedure[]> GetAcknowledgedProcedures(string alarmId);
    
    Task<AlarmDetailsPayload?> GetAlarmDetails(string queryId);
    Task<AlarmEvent?> GetAlarmEvent(int alarmId);
    Task<string> GetAlarmsUserFullName(string userId);

    string GetImageUrl(string userProfileImagePath);
}
