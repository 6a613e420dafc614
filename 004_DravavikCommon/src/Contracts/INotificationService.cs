/*
 * Manages a socket connection for system events: Connect and Disconnect, subscribing per
 * EventType, and observable status for the socket, the connection and subscriptions.
 */
using System;
using System.Threading.Tasks;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;

namespace Dravavik.Common.Contracts
{

    public interface INotificationService
    {
        Task Connect();
        /// <summary>
        /// isPersistent defaults to true when the caller leaves it out.
        /// </summary>
        IObservable<SystemEvent> Subscribe(EventType eventType, bool isPersistent = true);
        /// <summary>
        /// Nullable bool, so each status can carry a third null state besides true and false.
        /// </summary>
        IObservable<bool?> SocketStatus { get; }
        IObservable<bool?> SocketConnectionStatus { get; }
        IObservable<string> SubscriptionStatus { get; }

        void Disconnect();

        string SubscriberId { get; }

        Task UnSubscribeServerEvent(EventType eventType);

        void ResetEvent(EventType eventType);
    }
}
