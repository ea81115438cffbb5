/*
 * Describes one scan line by its point count and a file offset, as two 32-bit fields in declared
 * order.
 */
using System;
using System.Runtime.InteropServices;

namespace Alrinor.Scanning.Measurement.Decoders
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]

    public struct PiCiLookupScanLine
    {
        public UInt32 NumberOfPoints;
        public UInt32 FileOffset;
    }
}
