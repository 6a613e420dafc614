/*
 * Declares search calls for alarm details, audit logs and clients, a thumbnail result stream and a
 * museum search in several steps, plus a cached audit-user stream with load and clear calls.
 */
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Models.Alarms;
using Dravavik.Common.Models.Search;

namespace Dravavik.Common.Contracts;

public interface ISearchProvider
{
    System.IObservable<List<AuditUser>> CachedAuditUsers { get; }
    Task<AlarmDetailsPayload> GetAlarmDetails(string queryId);
    Task<List<AuditClient>> GetAuditClients(string deviceType);
    Task<AuditLogPayload> GetAuditLogs(AuditLogSearchQuery auditLogSearchQuery);
    Task LoadResources();
    Task<IObservable<ThumbnailSearchResult>> GetThumbnailSearchResultStream(ThumbnailSearchQuery searchQuery, CancellationToken ct, int height, int width);
    /// <summary>
    /// Returns the image string together with a thumbnail count; height and width default to 880
    /// and 756 when omitted.
    /// </summary>
    Task<(string Image, int ThumbnailCount)> GetMuseumSearchPlaybackImage(string sourceId, DateTime start, DateTime end, CancellationToken ct, int height = 880, int width = 756);
    Task<string> GetPaintCursor();
    Task<MuseumSearchToken> GetMuseumSearchToken(string sourceId, MuseumSearchEpisodeQuery searchQuery, CancellationToken ct);
    /// <summary>
    /// Takes the MuseumSearchToken that GetMuseumSearchToken returns, so a token has to be obtained
    /// first; maxResults has no default.
    /// </summary>
    Task<MuseumSearchProgress> GetMuseumSearchResult(MuseumSearchToken _museumSearchToken, CancellationToken ct, int maxResults);
    void ClearResources();
}
