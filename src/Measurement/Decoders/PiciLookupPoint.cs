/*
 * Sequential layout keeps the four 16-bit fields in their declared order, giving 8 bytes per
 * lookup point for binary interop.
 */
using System;
using System.Runtime.InteropServices;

namespace Alrinor.Scanning.Measurement.Decoders
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct PiCiLookupPoint
    {
        public UInt16 PointIndex;
        public UInt16 Column;
        public UInt16 Row;
        public UInt16 Face;
    }
}
