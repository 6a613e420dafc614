/*
 * Publishes whether the server is reachable, driven by socket status changes from the notification
 * service, and exposes its upgrade events. When the socket reports down, a keep-alive call is
 * tried first, and a response with a token suppresses the down signal. A version counter drops
 * results that a later status change has overtaken.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;

namespace Dravavik.Common.Services
{
    public class ServerStatusNotification: IServerStatusNotifier
    {
        /// <summary>
        /// Starts true, so subscribers see the server as up until a failure is confirmed.
        /// </summary>
        private readonly BehaviorSubject<bool> _serverStatus = new(true);
        private readonly IWebApiClient _webApiClient;
        private readonly ReplaySubject<SystemEvent> _serverUpgradeStatus = new(1);
        private int _statusVersion;
        public IObservable<bool> ServerStatus => _serverStatus.DistinctUntilChanged();

        public IObservable<SystemEvent> ServerUpgradeStatus { get; private set; }

        public ServerStatusNotification(INotificationService notificationService, IWebApiClient webApiClient)
        {
            _webApiClient = webApiClient;
            notificationService.SocketStatus.Subscribe(OnSocketStatusChanged);
            ServerUpgradeStatus = notificationService.Subscribe(EventType.Upgrade, true);
        }

        // Handle connection errors.
        private async void OnSocketStatusChanged(bool? e)
        {
            try
            {
                // If not connected, lets check keepalive work or not
                // In case keeplive is working , socket status will be up
                // If keepalive fails, it means nothing is working
                bool isSocketUp = e??true;
                int version = Interlocked.Increment(ref _statusVersion);

                if (!isSocketUp)
                {
                    try
                    {
                        string ApiUrl = "/AppServer/api/v1/sessions/keep-alive";

                        var response = await _webApiClient.PostAsync<KeepAliveResponse>(ApiUrl, default);

                        // A token shows the server still answers over HTTP, so no down status is
                        // emitted.
                        if (response?.Token != null) return;
                    }
                    catch (Exception)
                    {
                        
                    }

                    // Another status change arrived during the await, so this stale false result
                    // is dropped.
                    if (version != Volatile.Read(ref _statusVersion)) return;
                }
              
                _serverStatus.OnNext(isSocketUp);
            }
            catch (Exception)
            {
            }
        }
    }
}
