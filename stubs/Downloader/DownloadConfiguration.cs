// Stand-in for the Downloader package's settings (package not served here), written from 004's
// WebApiClient.GetDownloadService: Timeout (ms), ChunkCount, ParallelDownload and the request headers given in
// RequestConfiguration.Headers (filled through a nested object initializer, so the object is there from the start).
using System.Net;

namespace Downloader
{
    public class DownloadConfiguration
    {
        /// <summary>Milliseconds that one read of the response may take.</summary>
        public int Timeout { get; set; } = 1000;

        /// <summary>Kept for the caller; this stand-in downloads in one stream.</summary>
        public int ChunkCount { get; set; } = 1;

        /// <summary>Kept for the caller; this stand-in downloads in one stream.</summary>
        public bool ParallelDownload { get; set; }

        public RequestConfiguration RequestConfiguration { get; set; } = new RequestConfiguration();
    }

    public class RequestConfiguration
    {
        public WebHeaderCollection Headers { get; set; } = new WebHeaderCollection();
    }
}
