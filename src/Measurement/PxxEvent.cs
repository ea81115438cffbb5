using System;
using System.Collections.Generic;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// An event whose handlers are held by Subscription objects: a handler is delivered to only
    /// while its subscription is connected, and releasing the subscription disconnects it.
    /// </summary>
    public class PxxEvent<T> where T : PxxEventArgs
    {
        private readonly List<Subscription<T>> connections = new List<Subscription<T>>();

        /// <summary>
        /// Ties the handler to the subscription; the connection lasts until the subscription is
        /// released.
        /// </summary>
        public void Connect(ref Subscription<T> subscription, EventHandler<T> handler)
        {
            lock (this.connections)
            {
                subscription.Connect(this, handler);
                this.connections.Add(subscription);
            }
        }

        internal void Disconnect(Subscription<T> subscription)
        {
            lock (this.connections)
            {
                this.connections.Remove(subscription);
            }
        }

        /// <summary>
        /// Calls every connected handler on the calling thread.
        /// </summary>
        public void Emit(T args)
        {
            Subscription<T>[] current;
            lock (this.connections)
            {
                current = this.connections.ToArray();
            }
            foreach (var subscription in current)
            {
                subscription.Invoke(this, args);
            }
        }

        public bool IsSubscribed()
        {
            lock (this.connections)
            {
                return this.connections.Count > 0;
            }
        }
    }
}
