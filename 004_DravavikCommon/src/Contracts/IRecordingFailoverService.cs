/*
 * Offers recording failover events both as a stream and as a concurrent dictionary with string
 * keys.
 */
using System;
using System.Collections.Concurrent;
using Dravavik.Common.Models.Notifications;

namespace Dravavik.Common.Contracts
{
    public interface IRecordingFailoverService
    {
        
            IObservable<SystemEvent> RecordingFailoverStream { get; }
            /// <summary>
            /// A ConcurrentDictionary, so several threads can read and write the events without
            /// extra locking.
            /// </summary>
            ConcurrentDictionary<string, SystemEvent> Events { get; }
        
    }
}
