namespace Alrinor.Scanning.Measurement
{
    using System;

    /// <summary>
    /// A P20 line taken by the profiler's rotating head: the look index the head aimed at, the one
    /// it reached when the line was taken, and the line's status flags.
    /// </summary>
    internal class ScanLineProfilerData : P20DecompressedLine
    {
        internal ScanLineProfilerData(int numberOfElevations, int numberOfReturns)
            : base(numberOfElevations, numberOfReturns)
        {
        }

        public int TargetLookIndex { get; set; }

        public int CurrentLookIndex { get; set; }

        /// <summary>A combination of <see cref="ScannedPointStatusFlags"/>.</summary>
        public ushort StatusFlags { get; set; }
    }

    /// <summary>Status flags of scanned points and lines.</summary>
    [Flags]
    public enum ScannedPointStatusFlags : ushort
    {
        None = 0,

        /// <summary>A placeholder without measurement.</summary>
        Dummy = 1
    }
}
