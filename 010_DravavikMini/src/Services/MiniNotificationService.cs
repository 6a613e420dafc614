using System;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Dravavik.Common.Contracts;
using Dravavik.Common.Models.Enums;
using Dravavik.Common.Models.Notifications;

namespace Dravavik.Mini.Services
{
    /// <summary>
    /// Notification stub: connecting and subscribing succeed immediately, but no server status or
    /// system event is ever delivered.
    /// </summary>
    public class MiniNotificationService : INotificationService
    {

        /// <summary>
        /// These fields are never assigned, so every call falls through the ?? and gets a fresh
        /// subject that nothing else holds.
        /// </summary>
        private Subject<bool> _serverStatus;
        private Subject<SystemEvent> _subject;

        /// <summary>
        /// Each read returns a new subject, so two subscribers never share one stream; neither
        /// receives a value.
        /// </summary>
        public IObservable<bool> ServerStatus => _serverStatus ?? new Subject<bool>();

        /// <summary>
        /// Has no setter and no initialiser, so it is always null; callers must not subscribe to it
        /// without a null check.
        /// </summary>
        public IObservable<bool?> SocketConnectionStatus { get; }
        public string SubscriberId { get; set; }
        public Task Connect()
        {
            return Task.FromResult(1);
        }

        public void Disconnect()
        {
        }

        public void ResetEvent(EventType eventType)
        {
        }

        public IObservable<SystemEvent> Subscribe(EventType eventType, bool isPersistent = true)
        {
            // The event type and persistence flag are ignored, and the returned stream never emits
            // or completes.
            return _subject ?? new Subject<SystemEvent>();
        }

        public Task UnSubscribeServerEvent(EventType eventType)
        {
            return Task.FromResult(1);
        }

        public IObservable<bool?> SocketStatus => new Subject<bool?>();
        public IObservable<string> SubscriptionStatus => new Subject<string>();
    }
}
