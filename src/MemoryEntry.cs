/*
 * Records one memory sample: when it was taken, how many bytes the application used, and an
 * ActivityType marker that is None unless the caller passes another value.
 */
using System;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning
{
    internal class MemoryEntry
    {
        /// <summary>
        /// Timestamp of memory consumption measurement
        /// </summary>
        public DateTime Timestamp
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }


        /// <summary>
        /// Number of bytes physically used by the application
        /// </summary>
        public ulong Memory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }


        /// <summary>
        /// Holds an ActivityType, not a flag; None means the sample marks no activity.
        /// </summary>
        public ActivityType IsActivityMarker
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }


        /// <summary>
        /// All three properties keep public setters, so these values may be changed after
        /// construction.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MemoryEntry(DateTime time, ulong memory, ActivityType isActivity = ActivityType.None)
        {
            Timestamp = time;
            Memory = memory;
            IsActivityMarker = isActivity;
        }
    }
}
