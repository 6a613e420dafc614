// Stand-in for Prism's PubSubEvent types (Prism is not served here), written from the project's callers.
namespace Prism.Events
{
    /// <summary>Keeps the subscriptions of one event; Publish calls each subscriber on the publishing thread.</summary>
    public abstract class EventBase
    {
        private readonly List<(SubscriptionToken Token, Delegate Action)> _subscriptions = new();

        protected SubscriptionToken InternalSubscribe(Delegate action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            var token = new SubscriptionToken(Unsubscribe);
            lock (_subscriptions)
                _subscriptions.Add((token, action));
            return token;
        }

        // Subscribers are called on a copy, so that one may subscribe or unsubscribe while the event is published.
        protected void InternalPublish(Action<Delegate> invoke)
        {
            Delegate[] actions;
            lock (_subscriptions)
                actions = _subscriptions.Select(s => s.Action).ToArray();
            foreach (var action in actions)
                invoke(action);
        }

        private void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(s => s.Token == token);
        }
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => InternalSubscribe(action);

        public void Publish() => InternalPublish(a => ((Action)a)());
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => InternalSubscribe(action);

        public void Publish(TPayload payload) => InternalPublish(a => ((Action<TPayload>)a)(payload));
    }

    /// <summary>Identifies one subscription; disposing it unsubscribes.</summary>
    public sealed class SubscriptionToken : IDisposable
    {
        private Action<SubscriptionToken> _unsubscribe;

        internal SubscriptionToken(Action<SubscriptionToken> unsubscribe)
        {
            _unsubscribe = unsubscribe;
        }

        public void Dispose()
        {
            _unsubscribe?.Invoke(this);
            _unsubscribe = null;
        }
    }
}
