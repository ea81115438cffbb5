/*
 * Holds per-session server state: an event queue with room for queueSize entries (200 by default),
 * whose waits time out after one second, and a repository of subscriptions.
 */
using System;

namespace Alrinor.Scanning.Measurement
{
    public class ServerSession
    {
        internal EventQueue<EventData> EventQueue { get; private set; }

        internal ObjectRepository<ISubscription> Subscriptions { get; private set; }

        public ServerSession(int queueSize = 200)
        {
            this.EventQueue = new EventQueue<EventData>(queueSize);
            this.EventQueue.SetWaitTimeout(TimeSpan.FromSeconds(1));
            this.Subscriptions = new ObjectRepository<ISubscription>();
        }
    }
}
