/*
 * Runs event and alarm searches and reports, and saves or deletes event alarms. Query, event and
 * alarm lists are published through observable streams; the query and alarm streams may emit null.
 */
using Dravavik.Common.Models;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.Search;

namespace Dravavik.Common.Contracts;

public interface IEventAlarmService
{
    IObservable<List<EventAlarmModel>?> QueryStream { get; }
    IObservable<List<EventModel>> EventStream { get; }
    IObservable<List<AlarmModel>?> AlarmStream { get; }

    Task LoadResources();

    //Save EventAlarms
    Task<EventAlarmModel[]?> SaveEventAlarm(EventAlarmModel eventAlarmModel);

    //Delete EventAlarms
    Task<EventAlarmModel[]?> DeleteEventAlarms(string[] alarmModels);

    Task<EventSearchResult[]?> PerformEventSearch(EventSearchRequest eventSearchRequest);

    /// <summary>
    /// Unlike the other search and report calls, this returns a non-nullable wrapper rather than a
    /// nullable result.
    /// </summary>
    Task<AlarmSearchResultWrapper> PerformAlarmSearch(AlarmSearchRequest alarmSearchRequest);

    void ClearResources();

    Task<AlarmQueryReportResult?> GetAlarmSearchReport(AlarmSearchRequest alarmSearchRequest);

    Task<EventSearchResult[]?> GetEventSearchReport(EventSearchRequest eventSearchRequest);
}
