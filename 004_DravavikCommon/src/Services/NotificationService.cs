/*
 * Spreads a fixed list of server event types across one or more websocket adapters and gives
 * callers one replaying observable per event type. The constructor builds the event list. It then
 * listens to app settings, splits the list into chunks by the configured channel count and gives
 * each chunk to an adapter. The first chunk goes to the injected adapter, which also subscribes
 * the conditional events. Each further chunk goes to a new adapter resolved from the container.
 * All adapters share one dictionary of channels keyed by event type, which Subscribe also reads
 * and fills. Connect and Disconnect act on every adapter at once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using System.Net.Http;
using System.Security.Authentication;
using Dravavik.Common.Models.App;
using Newtonsoft.Json;
using Prism.Ioc;
using Dravavik.Common.Models;

namespace Dravavik.Common.Services
{
    public class NotificationService : INotificationService
    {
        private readonly IWebSocketAdapter _webSocketAdapter;

        /// <summary>
        /// The public status properties report only the injected main adapter, not the extra
        /// adapters.
        /// </summary>
        public IObservable<bool?> SocketConnectionStatus => this._webSocketAdapter.SocketConnectionStatus;
        public IObservable<string> SubscriptionStatus => this._webSocketAdapter.SubscriptionStatus;
        public IObservable<bool?> SocketStatus => this._webSocketAdapter.SocketStatus;
        public string? SubscriberId => this._webSocketAdapter.SubscriberId;

        /// <summary>
        /// Holds only the extra adapters made for the second and later chunks. The main adapter is
        /// kept separately.
        /// </summary>
        private readonly List<IWebSocketAdapter> _websocketAdapters = new();
        private readonly List<EventType> _eventsToSubscribe = new();
        /// <summary>
        /// This one dictionary is passed to every adapter's ConfigureEvents and is also filled by
        /// Subscribe. Each event type therefore maps to a single subject.
        /// </summary>
        private readonly ConcurrentDictionary<EventType, SubjectBase<SystemEvent>> _channelMap = new();

        public NotificationService(IAppSettingsProvider appSettingsProvider, IWebSocketAdapter webSocketAdapter, ILoggerFactory loggerFactory)
        {
            this._webSocketAdapter = webSocketAdapter;
            this.ConfigureEvents();

            appSettingsProvider.AppSettingsStream.Subscribe(v =>
            {
                // The channel count is kept between 1 and the number of event types. A setting of
                // 0 gives 1 channel. With the 69 types listed below, a setting of 100 gives 69
                // channels.
                var totalCount = v.WebSocketChannels;
                totalCount = totalCount <= 0 ? 1 : totalCount;
                totalCount = totalCount > this._eventsToSubscribe.Count ? this._eventsToSubscribe.Count : totalCount;

                // Rounding up means the chunks cover every event. For example, 69 events over 4
                // channels gives a size of ceil(17.25) = 18, so the chunks hold 18, 18, 18 and 15
                // events.
                var chunkSize = (int)Math.Ceiling((double)this._eventsToSubscribe.Count / (double)totalCount);

                // Divide the events equally in multiple channels
                var splitEvents = this._eventsToSubscribe.Chunk(chunkSize).ToList();

                // Chunk can return fewer chunks than totalCount; for example, 70 events over 11
                // channels gives a chunk size of 7, so only 10 chunks exist. The loop therefore
                // runs over the chunks that exist.
                for (int i = 0; i < splitEvents.Count; i++)
                {
                    // Configure at least one channel containing the critical events
                    if (i == 0)
                    {
                        // The conditional events are subscribed only on the main adapter, and only
                        // in the first chunk's pass.
                        this._webSocketAdapter.SubscribeConditionalEvents();
                        this._webSocketAdapter.ConfigureEvents(splitEvents[i].ToList(), this._channelMap);
                        continue;
                    }

                    // Each extra chunk gets a new adapter from the Prism container. This works
                    // only if the container returns a new instance for each resolve.
                    var adapter = ContainerLocator.Container.Resolve<IWebSocketAdapter>();
                    adapter.ConfigureEvents(splitEvents[i].ToList(), this._channelMap);
                    this._websocketAdapters.Add(adapter);
                }
            });
        }
        /// <summary>
        /// Connect assumes the settings callback has already built the extra adapters. Adapters
        /// added after this call are not connected by it.
        /// </summary>
        public async Task Connect()
        {
            var tasks = this._websocketAdapters.Select(v => v.Connect()).ToList();
            tasks.Add(this._webSocketAdapter.Connect());
            // WhenAll waits for every adapter and fails if any of their connects fails.
            await Task.WhenAll(tasks);
        }

        private void ConfigureEvents()
        {
            
            // Sixty-nine event types are listed here. Their order decides which chunk, and so
            // which adapter, each one lands in.
            this._eventsToSubscribe.Add(EventType.AccessControl);
            this._eventsToSubscribe.Add(EventType.AlarmIsTriggered);
            this._eventsToSubscribe.Add(EventType.AlarmIsHandled);
            this._eventsToSubscribe.Add(EventType.AlarmEscalation);
            this._eventsToSubscribe.Add(EventType.AlarmExpiration);
            this._eventsToSubscribe.Add(EventType.ArchiveJobStatus);
            this._eventsToSubscribe.Add(EventType.ArchivingLocationDoesNotExist);
            this._eventsToSubscribe.Add(EventType.ArchiverCommunicationFailure);
            this._eventsToSubscribe.Add(EventType.BackupFailure);
            this._eventsToSubscribe.Add(EventType.BackupRestore);
            this._eventsToSubscribe.Add(EventType.Bookmark);
            this._eventsToSubscribe.Add(EventType.BulkOperation);
            this._eventsToSubscribe.Add(EventType.Configuration);
            this._eventsToSubscribe.Add(EventType.DashboardSQLRamCpuUsageSampling);
            this._eventsToSubscribe.Add(EventType.DashboardRamCpuUsageSampling);
            this._eventsToSubscribe.Add(EventType.DatabaseStatus);
            this._eventsToSubscribe.Add(EventType.DefaultUserPasswordAlert);
            this._eventsToSubscribe.Add(EventType.DefaultUserPasswordRemove);
            this._eventsToSubscribe.Add(EventType.DefaultDevicePasswordAlert);
            this._eventsToSubscribe.Add(EventType.DefaultDevicePasswordRemove);
            this._eventsToSubscribe.Add(EventType.DeviceStatus);
            this._eventsToSubscribe.Add(EventType.DigitalInput);
            this._eventsToSubscribe.Add(EventType.DuplicateLoginAlert);
            this._eventsToSubscribe.Add(EventType.EmailSendFailure);
            this._eventsToSubscribe.Add(EventType.ExportMedia);
            this._eventsToSubscribe.Add(EventType.EventSubsciptionFailure);
            this._eventsToSubscribe.Add(EventType.ExternalEvent);
            this._eventsToSubscribe.Add(EventType.ForceLogout);
            this._eventsToSubscribe.Add(EventType.GlobalSceneChanged);
            this._eventsToSubscribe.Add(EventType.HardDiskDriveSampling);
            this._eventsToSubscribe.Add(EventType.Instruction);
            this._eventsToSubscribe.Add(EventType.LoginFailAlert);
            this._eventsToSubscribe.Add(EventType.AccessViolationAlert);
            this._eventsToSubscribe.Add(EventType.LicenseFailure);
            this._eventsToSubscribe.Add(EventType.LowDiskSpace);
            this._eventsToSubscribe.Add(EventType.LowPressure);
            this._eventsToSubscribe.Add(EventType.LPR);
            this._eventsToSubscribe.Add(EventType.NASCommunicationFailure);
            this._eventsToSubscribe.Add(EventType.NoRecordingSettings);
            this._eventsToSubscribe.Add(EventType.NoArchiveStorageSettings);
            this._eventsToSubscribe.Add(EventType.NoStorageSettings);
            this._eventsToSubscribe.Add(EventType.NtpServiceFailure);
            this._eventsToSubscribe.Add(EventType.OpenAlarmCountEvent);
            this._eventsToSubscribe.Add(EventType.PartnerEventListenerDisconnected);
            this._eventsToSubscribe.Add(EventType.PLCInstruction);
            this._eventsToSubscribe.Add(EventType.QuickSetup);
            this._eventsToSubscribe.Add(EventType.RecordingTrack);
            this._eventsToSubscribe.Add(EventType.RecordingInterval);
            this._eventsToSubscribe.Add(EventType.RecordingStreamFailure);
            this._eventsToSubscribe.Add(EventType.RedundantActive);
            this._eventsToSubscribe.Add(EventType.RelayOutput);
            this._eventsToSubscribe.Add(EventType.ReplicationFailure);
            this._eventsToSubscribe.Add(EventType.Shutdown);
            this._eventsToSubscribe.Add(EventType.SnmpServiceFailure);
            this._eventsToSubscribe.Add(EventType.SqlServiceStatus);
            this._eventsToSubscribe.Add(EventType.SqlServiceInstanceFailure);
            this._eventsToSubscribe.Add(EventType.SqlServiceAuthentication);
            this._eventsToSubscribe.Add(EventType.SqlServiceNetworkFailure);
            this._eventsToSubscribe.Add(EventType.StorageInitializing);
            this._eventsToSubscribe.Add(EventType.StorageFailure);
            this._eventsToSubscribe.Add(EventType.Upgrade);
            this._eventsToSubscribe.Add(EventType.UpgradeAvailable);
            this._eventsToSubscribe.Add(EventType.UpgradeUploadComplete);
            this._eventsToSubscribe.Add(EventType.UpgradeFileVerify);
            this._eventsToSubscribe.Add(EventType.UpgradeFailure);
            this._eventsToSubscribe.Add(EventType.UppDateExpiration);
            this._eventsToSubscribe.Add(EventType.Logout);
            this._eventsToSubscribe.Add(EventType.TWACommunication);
            this._eventsToSubscribe.Add(EventType.SignalLoss);
        }

        public Task UnSubscribeServerEvent(EventType eventType)
        {
            return Task.CompletedTask;
        }

        public IObservable<SystemEvent> Subscribe(EventType eventType, bool isPersistent = true)
        {
            // Every call returns the shared replay channel for the event type, whatever
            // isPersistent holds.
            return this.SubscribePersistent(eventType);
        }

        private IObservable<SystemEvent> SubscribePersistent(EventType eventType)
        {
            
            if (!this._channelMap.TryGetValue(eventType, out var observableChannel))
            {
                // Each new channel replays the events of the last minute to subscribers who join
                // late.
                observableChannel = new ReplaySubject<SystemEvent>(TimeSpan.FromMinutes(1));

                // If two callers race, only one TryAdd succeeds. The loser then reads the channel
                // that won, so both callers get the same subject.
                if (this._channelMap.TryAdd(eventType, observableChannel))
                {
                    return observableChannel;
                }

                SubjectBase<SystemEvent>? internalObservableChannel = this._channelMap.TryGetValue(eventType, out var channel) ? channel : null;
                // A new subject that is not stored is returned only if the entry has been removed
                // between the failed add and this read, for example by ResetEvent.
                return internalObservableChannel ?? new ReplaySubject<SystemEvent>(TimeSpan.FromMinutes(1));
            }

            return observableChannel;
        }

        public void Disconnect()
        {
            // The extra adapters are disconnected first, then the main adapter.
            this._websocketAdapters.ForEach(v =>v.Disconnect());
            this._webSocketAdapter.Disconnect();
        }

        public void ResetEvent(EventType eventType)
        {
            // The channel is removed before it is completed. A later Subscribe then creates a
            // fresh channel, and the one-minute replay history of the old channel is lost.
            if (this._channelMap.TryRemove(eventType, out var observableChannel))
            {
                // Completing the channel ends every current subscription before the subject is
                // disposed.
                observableChannel.OnCompleted();
                observableChannel.Dispose();
            }
        }
    }
}
