/*
 * Caches the app server's alarm list and answers one-off alarm queries through the web API client.
 * The constructor subscribes to configuration notifications for alarm sources. New or changed
 * alarms reload the whole list, and deletions are removed from the cached list in place.
 * LoadResources fills the cache and ClearResources empties it. A reload or a removal signals
 * AlarmUpdateStream with a null payload; clearing sends no signal. The remaining methods each
 * build a URL, send one request and return what the client gives back.
 */
using Newtonsoft.Json;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace Dravavik.Common.Services
{
    public class AlarmService : IAlarmService
    {
        private readonly IWebApiClient _webApiClient;
        private readonly INotificationService _notificationService;

        /// <summary>
        /// Subscribers get a copy of a non-empty cached list, so their edits do not reach the
        /// cache. An empty list is passed on as the same instance.
        /// </summary>
        public IObservable<List<AlarmSearchModel>> CachedAlarms =>
            _cachedAlarms.Select(v => v.Any() ? v.ToList() : v);

        public IObservable<object> AlarmUpdateStream => _alarmUpdateStream;
        /// <summary>
        /// Replays only the latest list, so a late subscriber gets the current cache at once.
        /// Before the first OnNext it gets nothing.
        /// </summary>
        private readonly ReplaySubject<List<AlarmSearchModel>> _cachedAlarms = new ReplaySubject<List<AlarmSearchModel>>(1);

        /// <summary>
        /// Every OnNext here passes null, so the stream acts as a bare "alarms changed" signal, and
        /// only current subscribers see it.
        /// </summary>
        private readonly Subject<object> _alarmUpdateStream = new Subject<object>();


        public AlarmService(IWebApiClient webApiClient, INotificationService notificationService)
        {
            _webApiClient = webApiClient;
            _notificationService = notificationService;
            SubscribeNotifications();
        }

        private void SubscribeNotifications()
        {
            _notificationService.Subscribe(EventType.Configuration, true)
                .Where(v => v.SourceType == SourceType.Alarm)
                .Subscribe(async v =>
                {
                    // An exception from the reload or the removal is caught and dropped inside
                    // this async handler, so it never leaves the notification callback.
                    try
                    {
                        // New and Changed refetch the whole list from the server. Deleted edits
                        // the cached list locally with no request. Any other operation is ignored.
                        switch (v.Operation)
                        {
                            case EventOperation.Changed:
                            case EventOperation.New:
                                await GetAlarms();
                                break;
                            case EventOperation.Deleted:
                                HandleDeleted(v);
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
        }

        private void HandleDeleted(SystemEvent @event)
        {
            // This runs on the raw list held by the replay subject, so removals reach the cache.
            _cachedAlarms.Take(1).Subscribe(v =>
            {
                // Alarm Ids are strings, so SourceId is compared in its ToString form: SourceId 42
                // removes each alarm whose Id is "42". Matches are collected first, because
                // removing items while Where enumerates the list would throw.
                var toDelete = v.Where(r => r.Id == @event.SourceId.ToString()).ToList();
                toDelete.ForEach(d => v.Remove(d));
                // The signal fires only when something was removed, so a delete for an alarm that
                // is not cached stays silent.
                if (toDelete.Any())
                {
                    _alarmUpdateStream.OnNext(null);
                }
            });
        }

        public async Task LoadResources()
        {
            // Only cancellation exceptions are swallowed; any other failure from the request
            // reaches the caller.
            try
            {
                await GetAlarms();
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException) { }
        }

        public void ClearResources()
        {
            // After this the cache holds an empty list, which CachedAlarms passes on without
            // copying.
            _cachedAlarms.OnNext(new List<AlarmSearchModel>());
        }

        private async Task GetAlarms()
        {
            const string url = "/AppServer/api/v1/alarms";
            var value = await _webApiClient.GetAsync<List<AlarmSearchModel>>(url, CancellationToken.None).ConfigureAwait(false);
            // A null response keeps the old cache and sends no signal. Otherwise the new list
            // replaces the cache outright, and the update signal follows.
            if (value != null)
            {
                _cachedAlarms.OnNext(value);
                _alarmUpdateStream.OnNext(null);
            }
        }

        public async Task<string> GetAlarmsUserFullName(string userId)
        {
            var url = $"/AppServer/api/v1/alarm-user/{userId}";
            var response = await _webApiClient.GetAsync<string>(url, CancellationToken.None).ConfigureAwait(false);
            // The string from GetAsync is parsed once more as a JSON string value. A null response
            // gives an empty string, not null.
            return response == null ? string.Empty : JsonConvert.DeserializeObject<string>(response);
        }

        public async Task<AlarmProcedure[]> GetAcknowledgedProcedures(string alarmId)
        {
            var url = $"/AppServer/api/v1/alarm-procedure/{alarmId}";
            return await _webApiClient.GetAsync<AlarmProcedure[]>(url, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<AlarmEvent> GetAlarmEvent(int alarmId)
        {
            var url = $"/AppServer/api/v1/alarm-event/{alarmId}";
            return await _webApiClient.GetAsync<AlarmEvent>(url, CancellationToken.None).ConfigureAwait(false);
        }

        /// <summary>
        /// This overload returns only the payload. The overload that takes an AlarmDetailsQuery
        /// posts to the same endpoint and can also return an error model.
        /// </summary>
        public async Task<AlarmDetailsPayload> GetAlarmDetails(string queryId)
        {
            const string url = "/AppServer/api/v1/alarm-details";
            // The queryId goes as the request body.
            return await _webApiClient.PostAsync<AlarmDetailsPayload, string>(url, queryId, CancellationToken.None, false).ConfigureAwait(false);
        }

        public async Task<AlarmAdditionalInfo[]> GetAdditionInformation(AlarmAdditionalInfoQuery query)
        {
            const string url = "/AppServer/api/v1/additional-information";
            return await _webApiClient.PostAsync<AlarmAdditionalInfo[], AlarmAdditionalInfoQuery>(url, query, CancellationToken.None, false).ConfigureAwait(false);
        }

        public async Task<bool> ExecuteAlarmAction(params AssignToQuery[] query)
        {
            const string url = "/AppServer/api/v1/alarmaction";
            return await _webApiClient.PostAsync<AssignToQuery[]>(url, query, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<Models.ResponseModel<AlarmDetailsPayload, ErrorModel>> GetAlarmDetails(AlarmDetailsQuery query)
        {
            const string url = "/AppServer/api/v1/alarm-details";
            return await _webApiClient.PostAsyncWithErrorResponse<AlarmDetailsPayload, ErrorModel, AlarmDetailsQuery>(url, query, CancellationToken.None);
        }

        public async Task<AlarmHistoryPayloads[]> GetAlarmHistory(AlarmHistoryQuery query)
        {
            const string url = "/AppServer/api/v1/alarm-history";
            return await _webApiClient.PostAsync<AlarmHistoryPayloads[], AlarmHistoryQuery>(url, query, CancellationToken.None, false).ConfigureAwait(false);
        }

        public async Task<AssignToPayLoad[]> GetAssignToPayLoads(List<string> data, bool isActiveDirectory)
        {
            // Convert.ToInt32 turns the flag into 1 or 0, so true requests
            // ".../active-directory-local-user/1".
            var url = $"/AppServer/api/v1/active-directory-local-user/{Convert.ToInt32(isActiveDirectory)}";
            return await _webApiClient.PostAsync<AssignToPayLoad[], List<string>>(url, data, CancellationToken.None, false).ConfigureAwait(false);
        }

        public async Task DownloadProcedure(string fileId, string fileName, string destinationFolderPath)
        {
            var filePath = $"/AppServer/api/v1/procedure-files/{fileId}?{_webApiClient.GetToken()}&file-name={fileName}&time={DateTime.Now:yyyy-MM-dd HH:mm:ss}";
            // Path.GetFileName keeps only the last segment of fileName, so "docs\plan.pdf" is
            // saved as plan.pdf inside destinationFolderPath.
            var saveLocation = Path.Combine(destinationFolderPath, Path.GetFileName(fileName));
            await _webApiClient.GetDownloadAsync(saveLocation, filePath, CancellationToken.None).ConfigureAwait(false);
        }

        public string GetImageUrl(string userProfileImagePath)
        {
            // The doubled braces leave literal {0} and {1} placeholders. So "p.png" gives
            // "{0}/AppServer/api/v1/partner-files?{1}&filename=p.png", which is handed to GetUrl.
            var format = $"{{0}}/AppServer/api/v1/partner-files?{{1}}&filename={userProfileImagePath}";
            return _webApiClient.GetUrl(format);
        }
    }
}
