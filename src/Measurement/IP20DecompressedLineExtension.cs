using Alrinor.Scanning.Mathematics;
using System;


namespace Alrinor.Scanning.Measurement
{
    // IP20Line Extension for calculation of interpolated timestamp of a point within a line
    // on basis of P20 lines first and last point timestamps
    public static class IP20DecompressedLineExtension
    {
        /// <summary>
        /// Point time comes only from the line's first and last point time stamps, the point index
        /// and NumElevations, so per-point stamps lost in transformation do not matter.
        /// </summary>
        public static System.DateTime InterpolatePointTimeStamp(this IP20DecompressedLine line, int pointIndex)
        {
            // After doing coordinate transformations on IP20DecompressedLine, we need to ensure that the timestamps of the points that we interpolate are still consistent.
            // We achieve this by interpolation the point time stamp based on its index between the first and last point of the line.
            return LinePosTransform.InterpolateP20PointTimeStamp(line.FirstPointTimeStamp, line.LastPointTimeStamp, pointIndex, line.NumElevations);
        }
    }
}
