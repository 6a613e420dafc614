/*
 * Fetches event types, alarms and saved event-alarm queries from the app server and publishes them
 * through three ReplaySubjects that each hold one value. Every subscriber gets the latest list as
 * soon as it subscribes, plus every later refresh. LoadResources runs the three fetches in
 * parallel. ClearResources pushes empty lists rather than completing the subjects, so existing
 * subscriptions stay live. The search, report, save and delete calls go to the server directly and
 * return its response without touching the cached streams.
 */
using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Helpers;
using Dravavik.Common.Models.Search;

namespace Dravavik.Common.Services
{
    public class EventAlarmService : IEventAlarmService
    {
        private readonly IWebApiClient webApiClient;
        private readonly IAuthService authService;
        private readonly ILocaleService localeService;
        private readonly ReplaySubject<List<EventAlarmModel>> _cacheAlarmQueries;
        private readonly ReplaySubject<List<AlarmModel>> _cachedAlarms;
        private readonly ReplaySubject<List<EventModel>> _cachedEventModels;
        public EventAlarmService(IWebApiClient webApiClient, IAuthService authService, ILocaleService localeService)
        {
            this.webApiClient = webApiClient;
            this.authService = authService;
            this.localeService = localeService;
            // A buffer size of 1 means a late subscriber receives only the most recent list.
            _cacheAlarmQueries = new ReplaySubject<List<EventAlarmModel>>(1);
            _cachedAlarms = new ReplaySubject<List<AlarmModel>>(1);
            _cachedEventModels = new ReplaySubject<List<EventModel>>(1);
        }
        public IObservable<List<AlarmModel>> AlarmStream => _cachedAlarms;
        public IObservable<List<EventModel>> EventStream => _cachedEventModels;
        public IObservable<List<EventAlarmModel>> QueryStream => _cacheAlarmQueries;

        public void ClearResources()
        {
            // Subscribers receive empty lists, and later Get calls can publish again.
            _cacheAlarmQueries.OnNext([]);
            _cachedEventModels.OnNext([]);
            _cachedAlarms.OnNext([]);
        }

        public async Task<EventAlarmModel[]> DeleteEventAlarms(string[] alarmModels)
        {
            // The user name is lowercased here, but the list URL in GetEventAlarmModels uses it as
            // stored.
            var url = "/AppServer/api/v1/Opp-event-query?user=" + GlobalState.LoggedInUser.ToLowerInvariant();
            return await webApiClient.DeleteAsync<EventAlarmModel[], string[]>(url, alarmModels, CancellationToken.None);
        }

        public async Task GetAlarms(bool isAdUser)
        {
            // The bool is written into the path as "True" or "False".
            var url = $"/AppServer/api/v1/query-alarm-details/{isAdUser}";
            var alarmModels = await webApiClient.GetAsync<List<AlarmModel>>(url, CancellationToken.None).ConfigureAwait(false);

            // A null response leaves the previous list in place, and subscribers see nothing new.
            if (alarmModels != null)
            {
                _cachedAlarms.OnNext(alarmModels);
            }
        }

        public async Task<AlarmQueryReportResult> GetAlarmSearchReport(AlarmSearchRequest alarmSearchRequest)
        {
            var url = "/AppServer/api/v1/alarm-query-report";
            return await webApiClient.PostAsync<AlarmQueryReportResult, AlarmSearchRequest>(url, alarmSearchRequest, CancellationToken.None);
        }

        public async Task GetEventAlarmModels()
        {
            var url = "/AppServer/api/v1/Opp-event-query/list/" + GlobalState.LoggedInUser;

            var eventAlarmModels = await webApiClient.GetAsync<List<EventAlarmModel>>(url, CancellationToken.None).ConfigureAwait(false);

            if (eventAlarmModels != null)
            {
                _cacheAlarmQueries.OnNext(eventAlarmModels);
            }
        }

        public async Task GetEvents()
        {
            var url = "/AppServer/api/v1/Opp-event-type/list-byorder";

            var events = await webApiClient.GetAsync<List<EventModel>>(url, CancellationToken.None).ConfigureAwait(false);

            if (events != null)
            {
                // Display text is replaced with the localized string before the list is published.
                events.ForEach(v => v.EventDisplayText = localeService.GetLocaleStringByDisplayText(v.EventDisplayText)); ;
                _cachedEventModels.OnNext(events);
            }
        }

        public async Task<EventSearchResult[]> GetEventSearchReport(EventSearchRequest eventSearchRequest)
        {
            var url = "/AppServer/api/v1/Opp-event-type/report";
            return await webApiClient.PostAsync<EventSearchResult[], EventSearchRequest>(url, eventSearchRequest, CancellationToken.None);
        }

        public async Task LoadResources()
        {
            try
            {
                // The fetches run concurrently, and any that succeed still publish their lists.
                // Cancellation is swallowed. Other exceptions from the fetches reach the caller.
                await Task.WhenAll(GetEventAlarmModels(), GetEvents(), GetAlarms(authService.IsADUser));

            }
            catch (Exception ex) when (ex is TaskCanceledException or OperationCanceledException)
            {

            }
        }

        public async Task<AlarmSearchResultWrapper> PerformAlarmSearch(AlarmSearchRequest alarmSearchRequest)
        {
            var url = "/AppServer/api/v1/alarm-query-search";
            return await webApiClient.PostAsync<AlarmSearchResultWrapper, AlarmSearchRequest>(url, alarmSearchRequest, CancellationToken.None);
        }

        public async Task<EventSearchResult[]?> PerformEventSearch(EventSearchRequest eventSearchRequest)
        {
            var url = "/AppServer/api/v1/Opp-event-type/search";
            var results = await webApiClient.PostAsync<EventSearchResult[], EventSearchRequest>(url, eventSearchRequest, CancellationToken.None);
            // ToList copies only the references, so the localized descriptions land on the objects
            // in the returned array. A null result skips this step and null is returned.
            results?.ToList().ForEach(v => v.EventDescription = localeService.GetLocaleStringByDisplayText(v.EventDescription));
            return results;
        }

        public async Task<EventAlarmModel[]> SaveEventAlarm(EventAlarmModel eventAlarmModel)
        {
            var url = "/AppServer/api/v1/Opp-event-query";
            // The server's reply is returned as an array of queries.
            return await webApiClient.PostAsync<EventAlarmModel[], EventAlarmModel>(url, eventAlarmModel, CancellationToken.None);
        }  
    }
}
