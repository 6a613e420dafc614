/*
 * Folds many per-event-type notification streams into one dashboard status of Error, Warning or
 * None. Each event type has its own map of source ids that currently report a problem. That type's
 * stream yields its configured severity while the map is non-empty, and None once it empties.
 * CombineLatest over all the type streams picks the worst level and publishes it on a replay
 * subject holding the last value, so a late subscriber receives the current status at once. On
 * logout the status is forced to None, every map is emptied and a reset signal pushes None through
 * each type stream.
 */
namespace Dravavik.Common.Services
{
    using Contracts;
    using Models.Enums;
    using Models.Notifications;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;

    /// <summary>
    /// The declaration order does not express severity. RegisterNotification sets the precedence
    /// explicitly, with Error above Warning above None.
    /// </summary>
    public enum WarningType
    {
        None,
        Error,
        Warning,
    }

    public class DashboardNotificationService : IDashboardNotificationService
    {
        private INotificationService _notificationService;
        /// <summary>
        /// The buffer size of 1 replays only the latest status to each new subscriber.
        /// </summary>
        private ReplaySubject<WarningType> _dashboardEvents = new ReplaySubject<WarningType>(1);

        /// <summary>
        /// Holds the previous login value, so a reset happens only on a true-to-false change. A
        /// first false value, or a repeated false, does nothing.
        /// </summary>
        private bool _isLoggedIn;

        /// <summary>
        /// A plain Subject, so nothing is replayed. It is merged into every type stream, which lets
        /// one OnNext reach all of them.
        /// </summary>
        private Subject<WarningType> _resetEvents = new Subject<WarningType>();

        public IObservable<WarningType> DashboardEvents => _dashboardEvents;

        /// <summary>
        /// Gets one map per ConfigureEventSubscription call, so a logout can clear every map in one
        /// pass.
        /// </summary>
        private List<ConcurrentDictionary<Guid, bool>> _eventSourceMap = new List<ConcurrentDictionary<Guid, bool>>();

        public DashboardNotificationService(INotificationService notificationService, IAuthService authService)
        {
            _notificationService = notificationService;
            authService.LoginStatusStream
                .Subscribe(v =>
                {
                    // Example: the sequence true then false triggers the reset. The sequences
                    // false, false or true, true do not.
                    if (!v && _isLoggedIn)
                    {
                        _dashboardEvents.OnNext(WarningType.None);
                        // Status is pushed as None, the maps are cleared, and every per-type
                        // stream is reset to None so older warnings do not come back.
                        _eventSourceMap.ForEach((a) => a.Clear());
                        _resetEvents.OnNext(WarningType.None);
                    }

                    // Updated after the check, so the check compares against the previous value.
                    _isLoggedIn = v;
                });

            RegisterNotification();
        }

        /// <summary>
        /// Creates and registers a source map for one event type. It returns a stream that yields
        /// warningType while any source of that type is in a problem state, and None otherwise.
        /// DeviceStatus, ReplicationFailure and LicenseFailure pass Error; all other types use the
        /// Warning default.
        /// </summary>
        private IObservable<WarningType> ConfigureEventSubscription(EventType eventType, WarningType warningType = WarningType.Warning)
        {
            var eventMap = new ConcurrentDictionary<Guid, bool>();
            _eventSourceMap.Add(eventMap);

            return _notificationService.Subscribe(eventType, true)
                .Select(v =>
                {
                    if (IsErrorOrWarning(v))
                    {
                        // TryAdd leaves an existing id unchanged, so repeated problem reports from
                        // one source count once. TryRemove on an absent id does nothing.
                        eventMap.TryAdd(v.SourceId, true);
                    }
                    else
                    {
                        eventMap.TryRemove(v.SourceId, out _);
                    }


                    // Example: sources A and B report problems, then A clears. The map still holds
                    // B, so the severity stays. Once B clears too, the map is empty and None is
                    // returned.
                    if (!eventMap.Any())
                    {
                        return WarningType.None;
                    }

                    return warningType;
                })
                .Merge(_resetEvents)
                .StartWith(WarningType.None); // Initial state is "none"
        }

        private void RegisterNotification()
        {
            // Each call below creates and registers one map, so the map list gains one entry per
            // line. The combined list holds one value per line, in this order.
            Observable.CombineLatest(
                ConfigureEventSubscription(EventType.NtpServiceFailure),
                ConfigureEventSubscription(EventType.LowDiskSpace),
                ConfigureEventSubscription(EventType.SnmpServiceFailure),
                ConfigureEventSubscription(EventType.DeviceStatus, WarningType.Error),
                ConfigureEventSubscription(EventType.NoStorageSettings),
                ConfigureEventSubscription(EventType.NoArchiveStorageSettings),
                ConfigureEventSubscription(EventType.EventSubsciptionFailure),
                ConfigureEventSubscription(EventType.BulkOperation),
                ConfigureEventSubscription(EventType.GlobalSceneChanged),
                ConfigureEventSubscription(EventType.UpgradeAvailable),
                ConfigureEventSubscription(EventType.UpgradeFailure),
                ConfigureEventSubscription(EventType.BackupFailure),
                ConfigureEventSubscription(EventType.MaintenanceVolume),
                ConfigureEventSubscription(EventType.RecordingStreamFailure),
                ConfigureEventSubscription(EventType.StorageInitializing),
                ConfigureEventSubscription(EventType.StorageFailure),
                ConfigureEventSubscription(EventType.MaintenanceNoStorage),
                ConfigureEventSubscription(EventType.LowPressure),
                ConfigureEventSubscription(EventType.ReplicationFailure, WarningType.Error),
                ConfigureEventSubscription(EventType.LicenseFailure, WarningType.Error),
                ConfigureEventSubscription(EventType.RedundantActive),
                ConfigureEventSubscription(EventType.IsNvrVersionNewer),
                ConfigureEventSubscription(EventType.AdvancedLogCollectionMode),
                ConfigureEventSubscription(EventType.SqlServiceStatus),
                ConfigureEventSubscription(EventType.SqlServiceInstanceFailure),
                ConfigureEventSubscription(EventType.SqlServiceAuthentication),
                ConfigureEventSubscription(EventType.SqlServiceNetworkFailure),
                ConfigureEventSubscription(EventType.DatabaseStatus),
                ConfigureEventSubscription(EventType.PartnerEventListenerDisconnected),
                ConfigureEventSubscription(EventType.EmailSendFailure),
                ConfigureEventSubscription(EventType.OpenAlarmCountEvent),
                ConfigureEventSubscription(EventType.ArchiveTask),
                ConfigureEventSubscription(EventType.ArchiveJobStatus),
                ConfigureEventSubscription(EventType.ArchivingLocationDoesNotExist),
                ConfigureEventSubscription(EventType.ArchiverCommunicationFailure),
                ConfigureEventSubscription(EventType.NASCommunicationFailure))
                .Subscribe((v) =>
                {
                    // Any Error wins, then any Warning, otherwise None. Example: [None, Warning,
                    // Error] gives Error, and [None, Warning] gives Warning.
                    var eventState = v.Any(t => t.Equals(WarningType.Error))
                        ? WarningType.Error
                        : v.Any(t => t.Equals(WarningType.Warning))
                            ? WarningType.Warning
                            : WarningType.None;

                    _dashboardEvents.OnNext(eventState);
                });
        }

        /// <summary>
        /// On and Offline always count as problems. Online and Ready count only when the event
        /// carries an ErrorCode key. &amp;&amp; binds tighter than ||, so the ErrorCode test
        /// applies to both of those states. Any other state, for example Online without an
        /// ErrorCode, removes the source from its map.
        /// </summary>
        private bool IsErrorOrWarning(SystemEvent systemEvent)
        {
            return systemEvent.EventState == EventState.On
                || systemEvent.EventState == EventState.Offline
                || (systemEvent.EventState == EventState.Online || systemEvent.EventState == EventState.Ready) && systemEvent.GetKeyValue("ErrorCode") != null;
        }
    }
}
