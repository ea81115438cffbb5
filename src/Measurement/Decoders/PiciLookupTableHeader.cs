using System.Runtime.InteropServices;

namespace Alrinor.Scanning.Measurement.Decoders
{
    /// <summary>
    /// Sequential layout; field order and sizes must match the stored header, six 4-byte fields
    /// giving 24 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct PiCiLookupTableHeader
    {
        public uint SerialNr;                     // Serial number of lookup table
        public int Version;                      // Version number of PiCi lookup table
        public int Resolution;                   // Resolution of generated PiCi data
        /// <summary>
        /// Signed int while NumberOfScanLines is uint.
        /// </summary>
        public int TotalNumberOfPoints;          // Number of generated points for the whole 3d scan
        public uint NumberOfScanLines;            // Number of lines for the whole 3d scan
        public uint NumberOfPointsPerHalfCircle;  // Number of generated points in a half circle scan line
    }
}
