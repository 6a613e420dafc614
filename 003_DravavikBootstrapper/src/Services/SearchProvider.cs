/*
 * Builds application-server requests for the search screens: audit logs and clients, thumbnail
 * search, museum search and the playback image, while alarm details are passed on to the alarm
 * service. The only state is the audit-user subject. LoadResources replaces its list with the
 * server's, ClearResources empties it, and every CachedAuditUsers subscriber gets the current list
 * at once and each later one. Every other method builds a URL, makes one call and returns what the
 * client gives.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.Search;

namespace Dravavik.Bootstrapper.Services
{
    /// <summary>
    /// The search module's queries to the application server: audit logs with their users and
    /// clients, thumbnail search, museum (episode) search and alarm details. The audit users are
    /// loaded once per login and cached for every search screen.
    /// </summary>
    public class SearchProvider : ISearchProvider
    {
        private const string AuditLogsUrl = "/AppServer/api/v1/audit-logs";
        private const string ThumbnailSearchUrl = "/AppServer/api/v1/thumbnail-search";
        private const string MuseumSearchUrl = "/AppServer/api/v1/museum-search";
        private readonly IWebApiClient _webApiClient;
        private readonly IAlarmService _alarmService;
        /// <summary>
        /// Starting with an empty list means an early subscriber gets an empty list instead of
        /// waiting for the first load.
        /// </summary>
        private readonly BehaviorSubject<List<AuditUser>> _auditUsers = new BehaviorSubject<List<AuditUser>>(new List<AuditUser>());

        public SearchProvider(IWebApiClient webApiClient, IAlarmService alarmService)
        {
            _webApiClient = webApiClient;
            _alarmService = alarmService;
        }

        public IObservable<List<AuditUser>> CachedAuditUsers => _auditUsers;

        public async Task LoadResources()
        {
            var users = await _webApiClient.GetAsync<List<AuditUser>>($"{AuditLogsUrl}/users", CancellationToken.None).ConfigureAwait(false);
            // A null response is published as an empty list, so subscribers never receive null
            // from here.
            _auditUsers.OnNext(users ?? new List<AuditUser>());
        }

        public void ClearResources() => _auditUsers.OnNext(new List<AuditUser>());

        public Task<AlarmDetailsPayload> GetAlarmDetails(string queryId) => _alarmService.GetAlarmDetails(queryId);

        /// <summary>
        /// The device type is escaped for the query, and null is sent as an empty value.
        /// </summary>
        public Task<List<AuditClient>> GetAuditClients(string deviceType) =>
            _webApiClient.GetAsync<List<AuditClient>>($"{AuditLogsUrl}/clients?deviceType={Uri.EscapeDataString(deviceType ?? string.Empty)}", CancellationToken.None);

        public Task<AuditLogPayload> GetAuditLogs(AuditLogSearchQuery auditLogSearchQuery) =>
            _webApiClient.PostAsync<AuditLogPayload, AuditLogSearchQuery>($"{AuditLogsUrl}/search", auditLogSearchQuery, CancellationToken.None);

        /// <summary>
        /// One request; the stream gives its result and completes (an empty stream when the server
        /// answers nothing), or fails with the request's error.
        /// </summary>
        public Task<IObservable<ThumbnailSearchResult>> GetThumbnailSearchResultStream(ThumbnailSearchQuery searchQuery, CancellationToken ct, int height, int width)
        {
            var url = $"{ThumbnailSearchUrl}?height={height}&width={width}";
            // FromAsync defers the POST until something subscribes and sends a new request for
            // each subscription; a null result is filtered out, leaving an empty stream.
            var stream = Observable.FromAsync(() => _webApiClient.PostAsync<ThumbnailSearchResult, ThumbnailSearchQuery>(url, searchQuery, ct))
                .Where(v => v != null);
            // The returned task is already complete and no request has been sent yet.
            return Task.FromResult(stream);
        }

        public async Task<(string Image, int ThumbnailCount)> GetMuseumSearchPlaybackImage(string sourceId, DateTime start, DateTime end, CancellationToken ct, int height = 880, int width = 756)
        {
            // Times go as UTC, with the colons escaped in the format so they come out literally; a
            // local 14:30:00 at UTC+2 is sent as T12:30:00Z.
            var url = $"{MuseumSearchUrl}/{sourceId}/playback-image?start={start.ToUniversalTime():yyyy-MM-ddTHH\\:mm\\:ssZ}&end={end.ToUniversalTime():yyyy-MM-ddTHH\\:mm\\:ssZ}&height={height}&width={width}";
            var result = await _webApiClient.GetAsync<PlaybackImage>(url, ct).ConfigureAwait(false);
            // A null response gives (null, 0).
            return (result?.Image, result?.ThumbnailCount ?? 0);
        }

        public Task<string> GetPaintCursor() => _webApiClient.GetAsync<string>($"{MuseumSearchUrl}/paint-cursor", CancellationToken.None);

        public Task<MuseumSearchToken> GetMuseumSearchToken(string sourceId, MuseumSearchEpisodeQuery searchQuery, CancellationToken ct) =>
            _webApiClient.PostAsync<MuseumSearchToken, MuseumSearchEpisodeQuery>($"{MuseumSearchUrl}/{sourceId}", searchQuery, ct);

        public Task<MuseumSearchProgress> GetMuseumSearchResult(MuseumSearchToken _museumSearchToken, CancellationToken ct, int maxResults) =>
            _webApiClient.GetAsync<MuseumSearchProgress>($"{MuseumSearchUrl}/results/{_museumSearchToken.SearchToken}?maxResults={maxResults}", ct);

        /// <summary>
        /// Holds the playback-image response when it is deserialized.
        /// </summary>
        private class PlaybackImage
        {
            public string Image { get; set; }
            public int ThumbnailCount { get; set; }
        }
    }
}
