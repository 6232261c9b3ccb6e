/*
 * Publish/subscribe contract: Subscribe returns a token, and passing that token to Unsubscribe
 * removes the handler.
 */
using System;

namespace Draberia.Interfaces
{
    public interface IEventAggregator
    {
        void Publish<T>(T message);

        Guid Subscribe<T>(Action<T> action);

        void Unsubscribe(Guid token);

        void ClearSubscriptions();
    }
}
