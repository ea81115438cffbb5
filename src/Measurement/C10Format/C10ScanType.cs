/*
 * Bit flags for C10 scan types; each value is a single power of two, so the flags can be combined.
 */
using System;

namespace Alrinor.Scanning.Measurement.C10Format
{
    [Flags]
    public enum C10ScanType
    {
        SCAN_MODE_SPLIT = 16777216,
        SCAN_MODE_FASTEST = 1073741824,
        SCAN_MODE_TARGET = 256
    }
}
