/*
 * A fixed-size, thread-shared FIFO that passes events from producer threads to consumer threads.
 * Every member locks the inner queue, so counts and the overflow flag are always read
 * consistently. When the queue is full, the oldest event is dropped to make room. Blocking reads
 * wait at most the configurable timeout, which is one hour by default.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace Alrinor.Scanning.Measurement
{
    public class EventQueue<TEvent>
    {
        /// <summary>
        /// Serves both as the storage and as the monitor object for every lock, Wait and Pulse in
        /// the class.
        /// </summary>
        Queue<TEvent> queue = null;
        int capacity = 0;
        bool overflown = false;
        TimeSpan waitTimeout = TimeSpan.FromHours(1);

        public EventQueue(int size) 
        {
            this.capacity = size;
            this.queue = new Queue<TEvent>(size);
        }
        public void Push(TEvent e) 
        {
            lock (this.queue) 
            {
                if (this.queue.Count == this.capacity) 
                {
                    // Queue is full
                    this.overflown = true;
                    // Dropping the oldest event keeps the newest ones. The overflow flag stays set
                    // after that, since nothing in the class resets it, not even Clear.
                    this.queue.Dequeue();
                }
                this.queue.Enqueue(e);
                // Wakes a single thread blocked in Pop or WaitForEvent, which resumes once this
                // lock is released.
                Monitor.Pulse(this.queue);
            }
        }
        public TEvent Pop() 
        {
            lock (this.queue) 
            {
                if (this.queue.Count > 0) 
                {
                    return this.queue.Dequeue();
                }
                else 
                {
                    // Wait gives up the lock while sleeping, and only one wait is made. If the
                    // timeout expires, or another consumer takes the pushed event first, the count
                    // is still zero and a TimeoutException follows.
                    Monitor.Wait(this.queue, this.waitTimeout);
                    if (this.queue.Count == 0) 
                    {
                        throw new TimeoutException("Event queue timed out");
                    }
                    return this.queue.Dequeue();
                }
            }
        }
        public bool TryPop(ref TEvent e) 
        {
            lock (this.queue) 
            {
                if (this.queue.Count == 0) 
                {
                    return false;
                }
                else 
                {
                    e = this.queue.Dequeue();
                    return true;
                }
            }
        }
        public bool WaitForEvent() 
        {
            lock (this.queue) 
            {
                if (this.queue.Count > 0) 
                {
                    return true;
                }
                else 
                {
                    Monitor.Wait(this.queue, this.waitTimeout);
                    return (this.queue.Count == 0) ? false : true;
                }
            }
        }
        public bool HasOverflown() 
        {
            lock (this.queue) 
            {
                return this.overflown;
            }
        }
        public void SetWaitTimeout(TimeSpan timeout) 
        {
            lock (this.queue) 
            {
                this.waitTimeout = timeout;
            }
        }
        public void Clear() 
        {
            lock (this.queue) 
            {
                this.queue.Clear();
            }
        }
        public bool Empty() 
        {
            lock (this.queue) 
            {
                return (this.queue.Count == 0) ? true : false;
            }
        }
    }
}
