using System;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement
{
    public static class DecompressedLineExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static float[] X(this IDecompressedLine decompressedLine)
        {
            // Range, El and Az must hold at least NumElevations entries each, or indexing throws.
            int count = decompressedLine.NumElevations;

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
            int count = decompressedLine.NumElevations;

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
            int count = decompressedLine.NumElevations;

            var result = new float[count];

            for (int i = 0; i < count; ++i)
            {
                // z = r·sin(el); elevation π/2 points straight up, giving z equal to the range.
                result[i] = decompressedLine.Range[i] * (float)Math.Sin(decompressedLine.El[i]);
            }

            return result;
        }
    }
}
