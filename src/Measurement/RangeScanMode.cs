/*
 * Range scan modes numbered from Speed at 0 to LongRange at 3.
 */
using System;

namespace Alrinor.Scanning.Measurement
{
    public enum RangeScanMode
    {
        Speed,
        Range,
        MediumRange,
        LongRange
    }
}
