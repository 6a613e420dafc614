using Dravavik.Common.Models.Common;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models;
using System.Collections.Generic;
using System;
using System.Reactive.Subjects;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Notifications;

namespace Dravavik.Mini.Services
{
    /// <summary>
    /// Resource notification stub: every subscription returns a silent stream and the live stream
    /// URL is empty.
    /// </summary>
    public class MiniResourceNotification : IResourceNotificationService
    {
        /// <summary>
        /// None of these fields is ever assigned, so each Subscribe call below builds a new,
        /// unshared subject that never emits.
        /// </summary>
        private Subject<Tuple<SystemEvent, bool>> _nvrStreamSubject;
        private Subject<SystemEvent> _resourceEventsSubject;
        private Subject<SystemEvent> _rnvrSubject;
        private Subject<bool> _recordingeventsubject;
        public void ClearResources()
        {
        }

        /// <summary>
        /// An empty URL leaves no live stream to open for any id.
        /// </summary>
        public string GetHttpLiveStreamUrl(Guid id)
        {
            return string.Empty;
        }

        public IObservable<Tuple<SystemEvent, bool>> SubscribeNvrStreamUpdates(Guid sourceId)
        {
            return _nvrStreamSubject ?? new Subject<Tuple<SystemEvent, bool>>();
        }

        public IObservable<SystemEvent> SubscribeResourceEvents(Guid resourceId)
        {
           return _resourceEventsSubject ?? new Subject<SystemEvent>();
        }

        public IObservable<SystemEvent> SubscribeRnvrEvents(Guid nvrId)
        {
            return _rnvrSubject ?? new Subject<SystemEvent>();
        }

        public IObservable<bool> SubscribeToRecordingStatus(Guid id)
        {
            // The recording status never arrives, so consumers keep whatever default state they
            // start with.
            return _recordingeventsubject ?? new Subject<bool>();
        }

        public IObservable<SystemEvent> SubscribeNvrStorageEvents(Guid resourceId)
        {
            return new Subject<SystemEvent>();
        }

        public IObservable<SystemEvent> SubscribeNvrVersionEvents(Guid resourceId)
        {
            return new Subject<SystemEvent>();
        }

        public IObservable<SystemEvent> SubscribeInternetGatewayEvents(Guid resourceId)
        {
            return new Subject<SystemEvent>();
        }

        public IObservable<SystemEvent> SubscribeExternalEvents(Guid resourceId)
        {
            return new Subject<SystemEvent>();
        }

        public IObservable<SystemEvent> SubscribeSystemEvents(Guid resourceId)
        {
            return new Subject<SystemEvent>();
        }

        public IObservable<SystemEvent> SubscribeNvrBackupRestoreEvents(Guid resourceId)
        {
            return new Subject<SystemEvent>();
        }

        public bool UnSubscribeResourceEvents(Guid resourceId)
        {
            return true;
        }

        public bool UnSubscribeNvrStorageEvents(Guid resourceId)
        {
            return true;
        }

        public bool UnSubscribeSystemEvents(Guid resourceId)
        {
            return true;
        }

        public bool UnSubscribeNvrBackupRestoreEvents(Guid resourceId)
        {
            return true;
        }

        public bool UnSubscribeInternetGatewayEvents(Guid resourceId)
        {
            return true;
        }

        public IObservable<ArchiveJob> ArchiveJobStatusStream => new Subject<ArchiveJob>();
        public IReadOnlyDictionary<Guid, TWAPayload> MicStatusDictionary => new Dictionary<Guid, TWAPayload>();
        public IObservable<IReadOnlyDictionary<Guid, TWAPayload>> MicStatusStream => new Subject<IReadOnlyDictionary<Guid, TWAPayload>>();
    }
}
