using System;

namespace Alrinor.Scanning.Mathematics
{
    /// <summary>
    /// Order and time of scan lines and points.
    /// </summary>
    internal static class LinePosTransform
    {
        /// <summary>
        /// Scanner clock of the P20 point time stamps: microseconds since 1970-01-01 00:00 UTC.
        /// </summary>
        private static readonly DateTime clockEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private const long TicksPerClockUnit = TimeSpan.TicksPerMillisecond / 1000;

        /// <summary>
        /// Position of a line in acquisition (file) order from its azimuth (spatial) index.
        /// A split scan acquires its lines in two passes: pass 1 the front lines 0 .. numAz-backAzSize-1
        /// in azimuth order, then pass 2 the back lines while turning back, so the last azimuth line
        /// comes first. Without back lines (backAzSize 0, or out of 1..numAz as for firstBackScanLine -1)
        /// the order is the identity.
        /// </summary>
        public static int LineSpatialIndexToTimeIndex(int lineSpatialIndex, int numAz, int backAzSize, out bool isPass1)
        {
            int frontAzSize = numAz - backAzSize;
            isPass1 = backAzSize <= 0 || backAzSize > numAz || lineSpatialIndex < frontAzSize;
            if (isPass1)
            {
                return lineSpatialIndex;
            }
            return frontAzSize + (numAz - 1 - lineSpatialIndex);
        }

        /// <summary>
        /// Time of a point, interpolated linearly by its elevation index between the time stamps of
        /// the first and the last point of the line. Points of further returns (index numElevations and
        /// up) take the time of their elevation.
        /// </summary>
        public static DateTime InterpolateP20PointTimeStamp(ulong firstPointTs, ulong lastPointTs, int pointIndex, int numElevations)
        {
            double fraction = (numElevations > 1) ? (double)(pointIndex % numElevations) / (numElevations - 1) : 0.0;
            long offset = (long)Math.Round((long)(lastPointTs - firstPointTs) * fraction);
            return clockEpoch.AddTicks(((long)firstPointTs + offset) * TicksPerClockUnit);
        }
    }
}
