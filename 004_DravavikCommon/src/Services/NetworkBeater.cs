/*
 * Polls API status URLs and publishes whether each one responds. Each URL gets one Payload, stored
 * under the lower-cased URL, that owns a status subject and a background loop. Subscribe creates
 * the payload if needed but does not start polling; Start(url) must be called afterwards, and
 * calling it for an unknown URL does nothing. Dispose stops every loop and empties the map.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Search;
using Dravavik.Common.Models;
using System.Collections.Generic;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;

namespace Dravavik.Common.Services
{
    public class NetworkBeater : INetworkBeater, IDisposable
    {
        private IWebApiClient _webApiClient;
        /// <summary>
        /// The keys are lower-cased URLs, so URLs that differ only in letter case share one
        /// payload. Each payload keeps the URL exactly as it was first passed to Subscribe.
        /// </summary>
        private ConcurrentDictionary<string, Payload> _callMap = new();

        private class Payload : IDisposable
        {
            private CancellationTokenSource? _cts;
            private bool _isDisposed = false;
            private IWebApiClient _webApiClient;
            private Subject<bool> _subject = new();
            private string _url = string.Empty;

            public Payload(IWebApiClient webApiClient, string url)
            {
                this._webApiClient = webApiClient;
                _url = url;
            }

            /// <summary>
            /// DistinctUntilChanged means subscribers see only changes. Repeated equal poll results
            /// within one subscription are dropped.
            /// </summary>
            public IObservable<bool> NewtworkStatus => this._subject.DistinctUntilChanged();

            private async Task<bool> IsNvrUp(string url)
            {
                return await this._webApiClient.GetApiStatusAsync(CancellationToken.None, url);
            }

            public void Start()
            {
                // A second Start while a loop is running does nothing. Only Stop clears the field
                // and allows a new loop.
                if (this._cts != null)
                {
                    return;
                }

                this._cts = new CancellationTokenSource();
                // The loop keeps a local copy of the source because Stop sets the field to null.
                // The copy lets the loop still see its own cancellation.
                CancellationTokenSource cts = this._cts;

                _ = Task.Run(async () =>
                {
                    while (!cts.IsCancellationRequested && !_isDisposed)
                    {
                        try
                        {
                            var result = await this.IsNvrUp(this._url);

                            // The flag is checked again after the awaited call, so no value is
                            // pushed into a subject that Dispose has already disposed.
                            if (_isDisposed) break;

                            this._subject.OnNext(result);
                        }
                        catch (TaskCanceledException)
                        {
                            // A cancelled request ends the loop. Any other failure publishes false
                            // and polling goes on.
                            break;
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                        catch (Exception)
                        {
                            this._subject.OnNext(false);
                        }

                        // The loop waits about five seconds between polls. This delay takes no
                        // token, so Stop takes effect only after the current wait ends.
                        await Task.Delay(5000);
                    }
                });
            }

            public void Stop()
            {
                this._cts?.Cancel();
                this._cts?.Dispose();
                this._cts = null;
            }

            public void Dispose()
            {
                _isDisposed = true;
                // The flag is set before Stop so that a loop still running exits on its next
                // check.
                Stop();
                _subject.Dispose();
            }
        }

        public NetworkBeater(IWebApiClient webApiClient)
        {
            this._webApiClient = webApiClient;
        }

        public void Start(string url)
        {
            if (!string.IsNullOrWhiteSpace(url) && this._callMap.TryGetValue(url.ToLowerInvariant(), out var payload))
            {
                lock (payload)
                {
                    payload.Start();
                }
            }
        }

        public void Stop(string url)
        {
            if (!string.IsNullOrWhiteSpace(url) && this._callMap.TryGetValue(url.ToLowerInvariant(), out var payload))
            {
                payload.Stop();
            }
        }

        public IObservable<bool> Subscribe(string url)
        {
            // GetOrAdd returns the payload already stored for the key if there is one. Otherwise
            // it stores the payload built here from the URL as passed in.
            return this._callMap.GetOrAdd(url.ToLowerInvariant(), new Payload(this._webApiClient, url)).NewtworkStatus;
        }

        public void Dispose()
        {
            foreach (KeyValuePair<string, Payload> kvp in this._callMap)
            {
                kvp.Value.Dispose();
            }

            this._callMap.Clear();
        }
    }
}
