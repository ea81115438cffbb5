/*
 * Holds a scan line's header: a 16-bit magic and a 16-bit point count, then a 32-bit line index;
 * with Pack = 4 this takes 8 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Alrinor.Scanning.Measurement.Decoders
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 4)]
	public struct PiCiLookupScanLineHeader
	{
		public UInt16 Magic;
		public UInt16 NumberOfPoints;
		public UInt32 LineIndex;
	}
}
