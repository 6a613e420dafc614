/*
 * Gives per-resource event streams keyed by Guid for resources, NVR storage and version, internet
 * gateways, external sources, the system, backup and restore, RNVRs, recording status and stream
 * updates. Each Unsubscribe method returns a bool. It also exposes archive job status, live stream
 * URLs and mic status, with mic status given both as a snapshot and as a stream.
 */
using System;
using System.Collections.Generic;
using Dravavik.Common.Models;
using Dravavik.Common.Models.App;
using Dravavik.Common.Models.Common;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.NVR;
using Dravavik.Common.Models.Notifications;

namespace Dravavik.Common.Contracts
{
    public interface IResourceNotificationService
    {
        IObservable<SystemEvent> SubscribeResourceEvents(Guid resourceId);
        /// <summary>
        /// Returns a bool result for the resource id that was passed.
        /// </summary>
        bool UnSubscribeResourceEvents(Guid resourceId);
        IObservable<SystemEvent> SubscribeNvrStorageEvents(Guid resourceId);
        IObservable<SystemEvent> SubscribeNvrVersionEvents(Guid resourceId);
        bool UnSubscribeNvrStorageEvents(Guid resourceId);
        IObservable<SystemEvent> SubscribeInternetGatewayEvents(Guid resourceId);
        IObservable<SystemEvent> SubscribeExternalEvents(Guid resourceId);
        IObservable<SystemEvent> SubscribeSystemEvents(Guid resourceId);
        bool UnSubscribeSystemEvents(Guid resourceId);
        IObservable<SystemEvent> SubscribeNvrBackupRestoreEvents(Guid resourceId);
        bool UnSubscribeNvrBackupRestoreEvents(Guid resourceId);
        bool UnSubscribeInternetGatewayEvents(Guid resourceId);
        IObservable<SystemEvent> SubscribeRnvrEvents(Guid nvrId);
        /// <summary>
        /// Unlike the other subscriptions, this one pushes bare bool values instead of SystemEvent
        /// objects.
        /// </summary>
        IObservable<bool> SubscribeToRecordingStatus(Guid id);
        /// <summary>
        /// Each item pairs a SystemEvent with a bool flag in a Tuple.
        /// </summary>
        IObservable<Tuple<SystemEvent, bool>> SubscribeNvrStreamUpdates(Guid sourceId);
        void ClearResources();
        IObservable<ArchiveJob> ArchiveJobStatusStream { get; }
        /// <summary>
        /// Builds the URL string for the given Guid.
        /// </summary>
        string GetHttpLiveStreamUrl(Guid id);
        /// <summary>
        /// A read-only snapshot of TWAPayload values keyed by Guid, while MicStatusStream below
        /// pushes whole dictionaries of the same shape.
        /// </summary>
        IReadOnlyDictionary<Guid, TWAPayload> MicStatusDictionary { get; }
        IObservable<IReadOnlyDictionary<Guid, TWAPayload>> MicStatusStream { get; }
    }
}
