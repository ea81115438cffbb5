/*
 * Stores objects of any type under random positive 64-bit handles and returns the handle for later
 * lookup or removal. Every public method locks the dictionary, so calls from different threads do
 * not interleave. Zero is never issued as a handle and is the not-found result of ObjectToHandle.
 * Removal by handle and Clear call OnSessionTimeout on ITimeoutObject items; removal by object
 * does not.
 */
namespace Alrinor.Scanning.Measurement
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;

    public class ObjectRepository<TObject>
    {
        /// <summary>
        /// Also serves as the lock for every method; GenerateHandle is only called while it is
        /// held.
        /// </summary>
        private Dictionary<long, TObject> _objects;

        private readonly RandomNumberGenerator _random;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ObjectRepository()
        {
            this._random = RandomNumberGenerator.Create();
            this._objects = new Dictionary<long, TObject>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public long Register(TObject @object)
        {
            lock (this._objects)
            {
                long sessionHandle = this.GenerateHandle();
                this._objects.Add(sessionHandle, @object);
                return sessionHandle;
            }
        }

        /// <summary>
        /// Returns default(TObject), null for reference types, for an unknown handle, so a missing
        /// entry and a stored default value look the same.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TObject Find(long handle)
        {
            lock (this._objects)
            {
                TObject @object;
                this._objects.TryGetValue(handle, out @object);
                return @object;
            }
        }

        /// <summary>
        /// Returns false when the handle is not registered. A removed ITimeoutObject is notified, as
        /// in Clear.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Unregister(long subscriptionHandle)
        {
            lock (this._objects)
            {
                TObject existing;
                // Remove runs only after the lookup succeeds, and existing then holds the removed
                // object for the callback.
                var wasRemoved = this._objects.TryGetValue(subscriptionHandle, out existing)
                                 && this._objects.Remove(subscriptionHandle);
                var timeoutObject = existing as ITimeoutObject;
                if (wasRemoved && timeoutObject != null)
                {
                    // Runs while the lock is still held.
                    timeoutObject.OnSessionTimeout();
                }
                return wasRemoved;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Unregister(TObject @object)
        {
            lock (this._objects)
            {
                // ObjectToHandle takes the same lock again; Monitor locks are re-entrant on one
                // thread, so this does not block.
                var subscriptionHandle =
                    this.ObjectToHandle(@object);
                // Only the first match is removed, so an object registered under several handles
                // stays under the others.
                var wasRemoved = subscriptionHandle != (long)default(ulong) && this._objects.Remove(subscriptionHandle);
                return wasRemoved;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public long ObjectToHandle(TObject @object)
        {
            lock (this._objects)
            {
                // Linear scan using the stored value's Equals; dictionary enumeration order is
                // unspecified, so with duplicates the handle returned is not fixed.
                foreach (var item in this._objects)
                {
                    if (item.Value.Equals(@object))
                    {
                        return item.Key;
                    }
                }
            }

            return (long)default(ulong);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Size()
        {
            lock (this._objects)
            {
                return this._objects.Count;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            lock (this._objects)
            {
                foreach (var item in this._objects.Values)
                {
                    var timeoutObject = item as ITimeoutObject;
                    if (timeoutObject != null)
                    {
                        timeoutObject.OnSessionTimeout();
                    }
                }

                this._objects.Clear();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private long GenerateHandle()
        {
            var bytes = new byte[8];
            long handle;
            do
            {
                this._random.GetBytes(bytes);
                // Masking the sign bit gives a value from 0 to long.MaxValue; the loop draws again
                // on 0 or on a handle already in use. Example: bytes reading as -5
                // (0xFFFFFFFFFFFFFFFB) become 0x7FFFFFFFFFFFFFFB.
                handle = BitConverter.ToInt64(bytes, 0) & long.MaxValue;
            }
            while (handle == 0 || this._objects.ContainsKey(handle));

            return handle;
        }
    }
}
