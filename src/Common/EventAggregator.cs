using Draberia.Interfaces;
using System;
using System.Collections.Generic;

namespace Draberia.Common
{
    /// <summary>
    /// Allows for making calls which won't fail if the listening component isn't present.
    /// </summary>
    public sealed class EventAggregator : IEventAggregator
    {
        /// <summary>
        /// Subscriptions are matched in the order they were added.
        /// </summary>
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public void Publish<T>(T message)
        {
            var messageType = typeof(T);
            // A copy taken under the lock, so a handler or another thread may subscribe or
            // unsubscribe while this runs without another subscriber being skipped.
            Subscription[] subscriptions;
            lock (_subscriptions)
            {
                subscriptions = _subscriptions.ToArray();
            }
            for (int i=0; i<subscriptions.Length; i++)
            {
                var subscription = subscriptions[i];
                // Matching uses the static type T. A subscriber to a base type also gets derived
                // messages, but Publish<object> reaches only object subscribers.
                if (subscription.Type.IsAssignableFrom(messageType))
                {
                    subscription.Handle(message);
                }
            }
        }

        public Guid Subscribe<T>(Action<T> action)
        {
            if (action == null)
            {
                // A null action throws before anything is stored.
                throw new NullReferenceException(nameof(action));
            }

            var messageType = typeof(T);
            // The token is the only handle for unsubscribing later.
            var token = Guid.NewGuid();
            var subscription = new Subscription(messageType, action, token);

            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }

            return token;
        }

        public void Unsubscribe(Guid token)
        {
            lock (_subscriptions)
            {
                // An unknown token removes nothing and does not throw.
                _subscriptions.RemoveAll(x => x.Token == token);
            }
        }

        public void ClearSubscriptions()
        {
            lock (_subscriptions)
            {
                _subscriptions.Clear();
            }
        }
    }
}
