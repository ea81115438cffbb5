/*
 * Holds counts of deleted and filtered points plus a float array whose length the constructor sets
 * to the given point count.
 */
using System.Diagnostics;

#pragma warning disable 1591

namespace Alrinor.Scanning.Measurement
{
    public class FilterResult
    {
        public int DeletedPoints;
        public int FilteredPoints;
        public float[] qs;

        [DebuggerStepThrough]
        public FilterResult(int points)
        {
            qs = new float[points];
        }
    }
}
#pragma warning restore 1591
