using System;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Configuration;

namespace Dravavik.Bootstrapper.Services
{
    /// <summary>
    /// Fetches a video source's recorded frame at a given time from the application server, and
    /// asks it for snapshots of several sources at once.
    /// </summary>
    public class SnapshotService : ISnapshotService
    {
        private readonly IWebApiClient _webApiClient;

        public SnapshotService(IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
        }

        public Task<byte[]> GetSnapshotData(string resourceId, DateTime dateTime) =>
            _webApiClient.GetByteDataAsync($"/AppServer/api/v1/videos/{resourceId}/snapshot?time={dateTime.ToUniversalTime():yyyy-MM-ddTHH\\:mm\\:ssZ}", CancellationToken.None);

        public Task<byte[]> GetSnapshotImageData(string resourceId, DateTime dateTime) =>
            _webApiClient.GetByteDataAsync($"/AppServer/api/v1/videos/{resourceId}/snapshot-image?time={dateTime.ToUniversalTime():yyyy-MM-ddTHH\\:mm\\:ssZ}", CancellationToken.None);

        public Task<bool> RequestBulkSnapshot(BulkSnapshot bulkSnapShot) =>
            _webApiClient.PostAsync("/AppServer/api/v1/videos/bulk-snapshot", bulkSnapShot, CancellationToken.None);
    }
}
