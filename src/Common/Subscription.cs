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
        /// published type.
        /// </summary>
        internal void Handle<T>(T message)
        {
            ((Action<T>)Handler).Invoke(message);
        }
    }
}
