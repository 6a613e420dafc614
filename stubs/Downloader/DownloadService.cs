// Stand-in for the Downloader package's DownloadService (package not served here), written from 004's
// WebApiClient.GetWebDownloadAsync: DownloadFileTaskAsync(url, file, token) really downloads the url to the file
// with HttpClient, sending the configured headers, and raises DownloadStarted, DownloadProgressChanged
// (ProgressPercentage) and DownloadFileCompleted (AsyncCompletedEventArgs: Error set on a failure or a cancel,
// Cancelled on a cancel). The task itself does not throw; a file left unfinished is deleted.
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;

namespace Downloader
{
    /// <summary>
    /// Carries nothing in this stub; the Downloader package's start arguments also give the file
    /// name and the total size.
    /// </summary>
    public class DownloadStartedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Only the percentage in this stub; the package's progress arguments also report received
    /// bytes, total bytes and speed.
    /// </summary>
    public class DownloadProgressChangedEventArgs : EventArgs
    {
        public DownloadProgressChangedEventArgs(double progressPercentage)
        {
            ProgressPercentage = progressPercentage;
        }

        /// <summary>0..100; stays 0 while the server sends no length.</summary>
        public double ProgressPercentage { get; }
    }

    public class DownloadService
    {
        private readonly DownloadConfiguration _configuration;

        public DownloadService(DownloadConfiguration configuration)
        {
            _configuration = configuration ?? new DownloadConfiguration();
        }

        public event EventHandler<DownloadStartedEventArgs> DownloadStarted;

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        public event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;

        /// <summary>
        /// One attempt only: a failure goes straight to DownloadFileCompleted, while the package
        /// first tries again as many times as its configuration allows.
        /// </summary>
        public async Task DownloadFileTaskAsync(string url, string fileName, CancellationToken cancellationToken)
        {
            Exception error = null;
            try
            {
                await Download(url, fileName, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                error = ex;
                try
                {
                    File.Delete(fileName);
                }
                catch (Exception)
                {
                    // the file may still be held; the error below is what counts
                }
            }
            DownloadFileCompleted?.Invoke(this,
                new AsyncCompletedEventArgs(error, error is OperationCanceledException && cancellationToken.IsCancellationRequested, null));
        }

        private async Task Download(string url, string fileName, CancellationToken cancellationToken)
        {
            var timeout = TimeSpan.FromMilliseconds(_configuration.Timeout);
            using var handler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };
            using var client = new HttpClient(handler) { Timeout = timeout };
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            var headers = _configuration.RequestConfiguration?.Headers;
            if (headers != null)
                foreach (string name in headers)
                    request.Headers.TryAddWithoutValidation(name, headers[name]);

            using var response = await client
                .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken)
                .ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var total = response.Content.Headers.ContentLength;

            var folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(folder);
            DownloadStarted?.Invoke(this, new DownloadStartedEventArgs());

            await using var source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
            await using var target = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
            var buffer = new byte[81920];
            long received = 0;
            while (true)
            {
                int read;
                using (var readTimeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    readTimeout.CancelAfter(timeout);
                    read = await source.ReadAsync(buffer, readTimeout.Token).ConfigureAwait(false);
                }
                if (read == 0)
                    break;
                await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
                received += read;
                var percentage = total > 0 ? received * 100.0 / total.Value : 0;
                DownloadProgressChanged?.Invoke(this, new DownloadProgressChangedEventArgs(percentage));
            }
        }
    }
}
