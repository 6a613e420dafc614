/*
 * Bridges the notification web socket to observable channels, one per event type. The socket
 * client's events drive the status subjects and OnMessageReceived. A SubscriptionInfo message
 * supplies the subscriber id, then starts a batch subscription of the configured events over the
 * web API and stores that task. Later Event messages are pushed to the matching channel in the
 * shared channel map. Feature and licence updates add extra events through a subscription update,
 * but only after that initial batch finishes, and ConfigureEvents must supply the event list and
 * channel map before messages arrive.
 */
using CoolWebSocketClient;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;

namespace Dravavik.Common.Services
{
    public class WebSocketAdapter : IWebSocketAdapter
    {
        #region properties

        private readonly IWebSocketClient _webSocketClient;
        private readonly IWebApiClient _webApiClient;
        private readonly IAppVersionHandler _appVersionHandler;
        private readonly IAuthZService _authZService;
        private ServerFeatures _serverFeatures;
        /// <summary>
        /// Shared with the caller through ConfigureEvents. It is keyed by event type, and each
        /// value is the subject that receives events of that type.
        /// </summary>
        private ConcurrentDictionary<EventType, SubjectBase<SystemEvent>> _channelMap;
        private readonly ISystemLogger _logger;
        private List<EventType> _eventsToSubscribe;
        /// <summary>
        /// Task of the initial batch subscription. It is null until a SubscriptionInfo message
        /// arrives and again after logout, and the conditional and licensed additions poll it
        /// before sending their update.
        /// </summary>
        private Task _initialEventsSubscription;
        private bool _isFrLicensed;

        /// <summary>
        /// A buffer of one replays the latest value to new subscribers; null marks the state after
        /// logout.
        /// </summary>
        private readonly ReplaySubject<bool?> _socketConnectionStatus = new(bufferSize: 1);
        /// <summary>
        /// Mirrors the raw ConnectionStatus event of the client and starts at null. The client's
        /// heartbeat repeats that event every 15 seconds, and values are passed on here without
        /// deduplication.
        /// </summary>
        private readonly BehaviorSubject<bool?> _socketStatus = new(null);
        private readonly ReplaySubject<string> _subscriptionSubject = new(bufferSize: 1);

        public IObservable<bool?> SocketStatus => _socketStatus;
        /// <summary>
        /// DistinctUntilChanged applies per subscriber, so repeated true values from
        /// SubscriptionInfo messages show once.
        /// </summary>
        public IObservable<bool?> SocketConnectionStatus => _socketConnectionStatus.DistinctUntilChanged();
        public IObservable<string> SubscriptionStatus => _subscriptionSubject.DistinctUntilChanged();

        public string SubscriberId { get; set; }
        #endregion

        #region init

        public WebSocketAdapter(IAuthService authService, IWebSocketClient webSocketClient, IWebApiClient webApiClient, IAppVersionHandler appVersionHandler, IAuthZService authZService, ILoggerFactory loggerFactory)
        {
            _webApiClient = webApiClient;
            _appVersionHandler = appVersionHandler;
            _authZService = authZService;
            _webSocketClient = webSocketClient;
            _webSocketClient.ConnectionStatus += _webSocketClient_ConnectionStatus;
            _webSocketClient.MessageReceived += OnMessageReceived;
            _webSocketClient.ErrorOccured += _webSocketClient_ErrorOccured;
            _logger = loggerFactory.GetSystemLogger(Modules.VaxModule);
            // A false login status resets the status streams and the stored subscription task, so
            // a new session waits for its own SubscriptionInfo.
            authService.LoginStatusStream.Subscribe(v =>
            {
                if (!v)
                {
                    Cleanup();
                }
            });
        }

        /// <summary>
        /// Each supported-features or authorization update recomputes the extra events and sends
        /// them as an addition. Each call to this method adds another pair of subscriptions.
        /// </summary>
        public void SubscribeConditionalEvents()
        {
            _appVersionHandler.SupportedFeaturesStream.Subscribe((v) =>
            {
                _serverFeatures = v;
                ConditionalEventsToSubscribe();
            });

            _authZService.AuthUpdateStream.Subscribe((_) =>
            {
                _isFrLicensed = _authZService.LicAllowIntegrationPartnerFR;
                AddLicenseBasedEvent();
            });
        }

        /// <summary>
        /// Must run before the first message, because OnMessageReceived reads both values; a null
        /// list or map throws there and the error is only logged.
        /// </summary>
        public void ConfigureEvents(List<EventType> eventsToSubscribe, ConcurrentDictionary<EventType, SubjectBase<SystemEvent>> channelMap)
        {
            _eventsToSubscribe = eventsToSubscribe;
            _channelMap = channelMap;
        }
        #endregion

        #region client events

        private void _webSocketClient_ErrorOccured(object sender, ErrorEventArgs e)
        {
            _logger.Error("Websocket error ", e.GetException());
        }

        private void _webSocketClient_ConnectionStatus(object sender, bool e)
        {
            _socketStatus.OnNext(e);
        }

        /// <summary>
        /// SubscriberId is left unchanged. The RedundantActive channel receives a null event, which
        /// its subscribers must handle.
        /// </summary>
        private void Cleanup()
        {
            _initialEventsSubscription = null;

            _socketConnectionStatus.OnNext(null);
            _socketStatus.OnNext(null);
            _subscriptionSubject.OnNext(null);

            CleanupStream(EventType.RedundantActive);
        }

        private void CleanupStream(EventType eventType)
        {
            if (_channelMap != null && _channelMap.TryGetValue(eventType, out var channel))
            {
                channel.OnNext(null);
            }
        }
        #endregion

        #region commands
        public async Task Connect()
        {
            await _webSocketClient.Connect();
        }

        /// <summary>
        /// Errors are caught here because the method is async void. Example: with VMDC supported
        /// and action plans not, only VMDCCommand is added; with neither supported, nothing is
        /// sent. The method polls every 500 ms until the initial batch task exists, then awaits it
        /// so the addition follows the batch.
        /// </summary>
        private async void ConditionalEventsToSubscribe()
        {
            try
            {
                var addEventsToSubscription = new List<EventType>();
                if (_serverFeatures.VMDCSupported) addEventsToSubscription.Add(EventType.VMDCCommand);
                if (_serverFeatures.VaxActionPlanSupported) addEventsToSubscription.Add(EventType.VAXActionPlanState);
                if (addEventsToSubscription.Any())
                {
                    while (_initialEventsSubscription == null)
                        await Task.Delay(500);
                    await _initialEventsSubscription;
                    await UpdateEventsSubscription(addEventsToSubscription);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while subscribing to conditional events.", ex);
            }
        }

        /// <summary>
        /// Uses the same waiting pattern as the conditional events. Only a licensed FR status adds
        /// FacialRecognition, and a lost licence sends no removal.
        /// </summary>
        public async void AddLicenseBasedEvent()
        {
            try
            {
                var licensedEventsToSubscribe = new List<EventType>();
                if (_isFrLicensed) licensedEventsToSubscribe.Add(EventType.FacialRecognition);
                if (licensedEventsToSubscribe.Any())
                {
                    while (_initialEventsSubscription == null)
                        await Task.Delay(500);
                    await _initialEventsSubscription;
                    await UpdateEventsSubscription(licensedEventsToSubscribe);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while adding license-based events.", ex);
            }

        }

        /// <summary>
        /// Completes and disposes every channel before emptying the map, so later Subscribe calls
        /// create fresh subjects; a null map throws.
        /// </summary>
        public void UnSubscribeEvents()
        {
            foreach (var channelMapItem in _channelMap)
            {
                channelMapItem.Value.OnCompleted();
                channelMapItem.Value?.Dispose();
            }
            _channelMap.Clear();
        }
        /// <summary>
        /// Posts a one-element list naming the event. A false reply or an exception is only logged,
        /// so callers cannot tell failure from success.
        /// </summary>
        public async Task SubscribeServerEvent(EventType eventType)
        {
            try
            {
                var service = "/AppServer/api/v1/notification-subscribers/" + SubscriberId + "/subscribe";
                var list = new List<Parameters>
                {
                    new Parameters(eventType.ToString())
                };

                var isSubscribed = await _webApiClient.PostAsync(service, list);
                if (!isSubscribed)
                {
                    _logger.Error("Subscription unsuccessful..." + eventType);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("WebSocketAdapter : SubscribeServerEvent error", ex);
            }
        }

        /// <summary>
        /// Sends the event in the Remove list of a subscription update. The result is not checked,
        /// and errors go to the debug output only.
        /// </summary>
        public async Task UnSubscribeServerEvent(EventType eventType)
        {
            try
            {
                var service = "/AppServer/api/v1/notification-subscribers/" + SubscriberId + "/subscriptions";
                var list = new List<Parameters>
                {
                    new Parameters(eventType.ToString())
                };

                await _webApiClient.PutAsync(service, new EventsSubscriptionModel { Remove = list });
            }
            catch (Exception ex)
            {
                Debug.WriteLine("WebSocketAdapter : UnSubscribeServerEvent  error {0}", ex);
            }
        }

        /// <summary>
        /// The isPersistent flag does not change the result: every call returns the replaying
        /// channel from SubscribePersistent.
        /// </summary>
        public IObservable<SystemEvent> Subscribe(EventType eventType, bool isPersistent = true)
        {
            return SubscribePersistent(eventType);
        }

        private IObservable<SystemEvent> SubscribeTransient(EventType eventType)
        {
            if (!_channelMap.TryGetValue(eventType, out SubjectBase<SystemEvent> existingHandle))
            {
                existingHandle = new Subject<SystemEvent>();
                if (_channelMap.TryAdd(eventType, existingHandle))
                {
                    return existingHandle;
                }
                _channelMap.TryGetValue(eventType, out existingHandle);
                return existingHandle ?? new Subject<SystemEvent>();
            }
            return existingHandle;
        }

        /// <summary>
        /// Calls TryGetValue and then TryAdd. If another thread adds the same type in between,
        /// TryAdd fails and the winner's subject is read back, so all callers share one channel.
        /// The one-minute replay window hands late subscribers the events received during the last
        /// minute.
        /// </summary>
        private IObservable<SystemEvent> SubscribePersistent(EventType eventType)
        {
            if (!_channelMap.TryGetValue(eventType, out SubjectBase<SystemEvent> existingHandle))
            {
                existingHandle = new ReplaySubject<SystemEvent>(TimeSpan.FromMinutes(1));
                if (_channelMap.TryAdd(eventType, existingHandle))
                {
                    return existingHandle;
                }

                _channelMap.TryGetValue(eventType, out existingHandle);
                return existingHandle ??
                       new ReplaySubject<SystemEvent>(TimeSpan.FromMinutes(1));
            }

            return existingHandle;
        }

        private async Task BatchSubscribe(params string[] events)
        {
            await Subscribe(events);
        }

        /// <summary>
        /// Null events throw inside the try, so every failure ends as a log entry and the returned
        /// task does not fault, including the batch task that the additions await.
        /// </summary>
        private async Task Subscribe(params string[] events)
        {
            try
            {
                if (events == null) throw new ArgumentNullException(nameof(events));
                var service = "/AppServer/api/v1/notification-subscribers/" + SubscriberId + "/subscribe";

                var list = new List<Parameters>(events.Select(x => new Parameters(x)));

                var isSubcribed = await _webApiClient.PostAsync(service, list);
                if (!isSubcribed)
                {
                    _logger.Error("Subscription unsuccessful..." + string.Join(", ", events));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Subscription error...", ex);
            }
        }

        /// <summary>
        /// A null list becomes empty, so passing only additions sends an empty Remove list.
        /// </summary>
        private async Task UpdateEventsSubscription(List<EventType> eventsToSubscribe, List<EventType> eventsToRemove = null)
        {
            try
            {
                var service = "/AppServer/api/v1/notification-subscribers/" + SubscriberId + "/subscriptions";

                var model = new EventsSubscriptionModel
                {
                    Add = (eventsToSubscribe ?? [])
                        .Select(x => new Parameters(x.ToString())).ToList(),

                    Remove = (eventsToRemove ?? [])
                        .Select(x => new Parameters(x.ToString())).ToList()
                };

                var updated = await _webApiClient.PutAsync(service, model);
                if (!updated)
                {
                    _logger.Error("Failed to update events subscription.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("An error occurred while updating events subscription.", ex);
            }
        }
        /// <summary>
        /// Acts only while a subscriber id is held, so a second call does nothing; the id is
        /// cleared before the socket is closed.
        /// </summary>
        public void Disconnect()
        {
            if (!string.IsNullOrWhiteSpace(SubscriberId))
            {
                SubscriberId = null;
                _webSocketClient.Close(); // Close the WebSocket connection
            }
        }

        #endregion

        #region events
        /// <summary>
        /// The client raises this async void handler on a background task, and errors in parsing
        /// and dispatch are logged.
        /// </summary>
        private async void OnMessageReceived(object sender, string data)
        {
            Debug.WriteLine("WebSocketAdapter : Data {0}", data);
            try
            {
                if (!string.IsNullOrWhiteSpace(data))
                {
                    var events = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseEvents>(data);

                    // Type is compared with the enum names. A SubscriptionInfo message stores and
                    // publishes the new subscriber id and marks the connection ready. It then
                    // starts the batch subscription of the configured events, storing the task
                    // before awaiting it so that waiting additions can proceed.
                    if (events.Type == NotificationStatus.SubscriptionInfo.ToString())
                    {
                        SubscriberId = events.SubscriberId;
                        _subscriptionSubject.OnNext(SubscriberId);
                        _socketConnectionStatus.OnNext(true);
                        _initialEventsSubscription = BatchSubscribe(_eventsToSubscribe.Select(v => v.ToString()).ToArray());
                        await _initialEventsSubscription;
                        return;
                    }

                    if (events.Type == NotificationStatus.Event.ToString())
                    {
                        // Events whose type has no channel in the map are dropped.
                        foreach (var evnt in events.Events)
                        {
                            if (_channelMap.TryGetValue(evnt.EventType, out var subjectBase))
                            {
                                subjectBase.OnNext(evnt);
                            }
                        }
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error -------------------------- ", ex);

            }
        }

        /// <summary>
        /// Clears the id and pushes a bare ForceLogout event only while an id is held, so repeated
        /// calls emit once.
        /// </summary>
        private void NotifyLogout()
        {
            if (!string.IsNullOrWhiteSpace(SubscriberId))
            {
                SubscriberId = null;
                if (_channelMap.TryGetValue(EventType.ForceLogout, out var subjectBase))
                {
                    subjectBase.OnNext(
                        new SystemEvent
                        {
                            EventType = EventType.ForceLogout
                        });
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Wraps one event name for the subscription requests.
    /// </summary>
    public class Parameters
    {
        public Parameters(string eventType)
        {
            EventType = eventType;
        }

        public string EventType { get; set; }
    }

    /// <summary>
    /// Both lists start empty, so an update that sets only one of them still sends the other as
    /// empty.
    /// </summary>
    public class EventsSubscriptionModel
    {
        public List<Parameters> Add { get; set; } = new List<Parameters>();
        public List<Parameters> Remove { get; set; } = new List<Parameters>();
    }
}
