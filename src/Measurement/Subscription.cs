using System;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// A subscription held by an ObjectRepository; removing it from the repository (Unregister or
    /// Clear) calls OnSessionTimeout, which disconnects it from its event.
    /// </summary>
    public interface ISubscription : ITimeoutObject
    {
    }

    public class Subscription<T> : ISubscription where T : PxxEventArgs
    {
        private PxxEvent<T> pxxEvent;
        private EventHandler<T> handler;

        internal void Connect(PxxEvent<T> ev, EventHandler<T> eventHandler)
        {
            this.pxxEvent = ev;
            this.handler = eventHandler;
        }

        internal void Invoke(object sender, T args)
        {
            var eventHandler = this.handler;
            if (eventHandler != null)
            {
                eventHandler(sender, args);
            }
        }

        public void OnSessionTimeout()
        {
            var ev = this.pxxEvent;
            this.pxxEvent = null;
            this.handler = null;
            if (ev != null)
            {
                ev.Disconnect(this);
            }
        }
    }
}
