/*
 * Wraps a socket connection with a subscriber id, a subscription status stream, connect and
 * disconnect calls, and event routing set up by ConfigureEvents through a concurrent map from
 * EventType to a SystemEvent subject. The two socket streams use bool?, so each value is true,
 * false or null.
 */
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;
using System.Collections.Concurrent;
using System.Reactive.Subjects;

namespace Dravavik.Common.Contracts
{
    public interface IWebSocketAdapter
    {
        string SubscriberId { get; }
        IObservable<string> SubscriptionStatus { get; }
        IObservable<bool?> SocketStatus { get; }
        IObservable<bool?> SocketConnectionStatus { get; }

        Task Connect();
        void Disconnect();
        void SubscribeConditionalEvents();
        void ConfigureEvents(List<EventType> eventsToSubscribe, ConcurrentDictionary<EventType, SubjectBase<SystemEvent>> channelMap);
    }
}
