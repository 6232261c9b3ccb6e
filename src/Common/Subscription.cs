using System;

namespace Draberia.Common
{
    internal sealed class Subscription
    {
        internal Subscription(Type type, object handler, Guid token)
        {
            Type = type;
            Handler = handler;
            Token = token;
        }

        internal Type Type { get; }

        private object Handler { get; }

        internal Guid Token { get; }

        /// <summary>
        /// The cast relies on Action&lt;in T&gt; variance when the subscribed type is a base of the
        /// published type. Variance does not reach value types, so a value-type message for a
        /// base-type subscriber is handed on boxed.
        /// </summary>
        internal void Handle<T>(T message)
        {
            if (Handler is Action<T> action)
            {
                action.Invoke(message);
            }
            else
            {
                ((Delegate)Handler).DynamicInvoke(message);
            }
        }
    }
}
