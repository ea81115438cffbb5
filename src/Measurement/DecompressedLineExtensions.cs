using System;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement
{
    public static class DecompressedLineExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float[] X(this IDecompressedLine decompressedLine)
        {
            // Range, El and Az must hold at least NumPointInLine entries each, or indexing throws.
            int count = decompressedLine.NumPointInLine;

            var result = new float[count];

            for (int i = 0; i < count; ++i)
            {
                // Spherical to Cartesian with angles in radians: x = r·cos(el)·sin(az), so azimuth
                // 0 points along Y. E.g. r 10, el 0, az π/2 gives x 10.
                result[i] = decompressedLine.Range[i] * (float)(Math.Cos(decompressedLine.El[i]) * Math.Sin(decompressedLine.Az[i]));
            }

            return result;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float[] Y(this IDecompressedLine decompressedLine)
        {
            int count = decompressedLine.NumPointInLine;

            var result = new float[count];

            for (int i = 0; i < count; ++i)
            {
                // y = r·cos(el)·cos(az); with el 0 and az 0, y equals the range.
                result[i] = decompressedLine.Range[i] * (float)(Math.Cos(decompressedLine.El[i]) * Math.Cos(decompressedLine.Az[i]));
            }

            return result;

        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float[] Z(this IDecompressedLine decompressedLine)
        {
            int count = decompressedLine.NumPointInLine;

            var result = new float[count];

            for (int i = 0; i < count; ++i)
            {
                // z = r·sin(el); elevation π/2 points straight up, giving z equal to the range.
                result[i] = decompressedLine.Range[i] * (float)Math.Sin(decompressedLine.El[i]);
            }

            return result;
        }

        /// <summary>Whether the point at the index holds a measurement (see P20DecompressedLine.DecodePoint).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsPointValid(this IDecompressedLine decompressedLine, int index)
        {
            return decompressedLine.Intensity[index] >= P20DecompressedLine.MinimumValidIntensity;
        }

        /// <summary>Removes the point at the index by marking it invalid.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RemovePointAtIndex(this IDecompressedLine decompressedLine, int index)
        {
            decompressedLine.Intensity[index] = P20DecompressedLine.InvalidIntensity;
        }

        private static readonly Random ElevationRandom = new Random();

        /// <summary>
        /// Shifts the elevations of the line by one normally distributed offset with a standard
        /// deviation of deltaElFactor times deltaEl, so nearly all offsets stay within three deltaEl
        /// times the factor; a factor of 0 leaves the line unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RandomizeElevation(this IDecompressedLine decompressedLine, double deltaElFactor, double deltaEl)
        {
            double u1, u2;
            lock (ElevationRandom)
            {
                u1 = 1.0 - ElevationRandom.NextDouble();
                u2 = ElevationRandom.NextDouble();
            }
            // Box-Muller transform of two uniform numbers into a standard normal one.
            var offset = (float)(deltaElFactor * deltaEl * Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2));
            for (int i = 0; i < decompressedLine.NumPointInLine; ++i)
            {
                decompressedLine.El[i] += offset;
            }
        }
    }
}
