/*
 * Keeps running minimum and maximum X, Y, Z and intensity over the scan lines passed to
 * CollectStatistics, and counts lines whose first point carries TiltValid. It also converts these
 * values to and from a fixed 64-byte record. In that record a length of 64 sits at both ends,
 * around a scan-rate float, the eight max/min pairs, the last line number and four int slots, one
 * of which holds the tilt-line count.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using Alrinor.Scanning;
using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning.Measurement.C10Format
{
    public class C10ScanTrailer
    {
        /// <summary>
        /// Number of bytes in the packaged representation
        /// </summary>
        public const int LENGTH = 64;

        /// <summary>
        /// Special value to be stored in the temporal buffer for slot header information.
        /// </summary>
        public const int LINE_NR = -1;

        /// <summary>
        /// Maxima start very low and minima very high, so the first point always replaces them;
        /// with no points collected, these values are what ToArray writes.
        /// </summary>
        public float maxx = -1e+10f;
        public float maxy = -1e+10f;
        public float maxz = -1e+10f;
        public float maxe = -1e+10f;

        public float minx = 1e+10f;
        public float miny = 1e+10f;
        public float minz = 1e+10f;
        public float mine = 1e+10f;

        public int NumValidTiltLines;
        public int LastLineNumber;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public C10ScanTrailer()
        {
        }

        /// <summary>
        /// Updates the statistics with the points of one scan line.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public unsafe void CollectStatistics(int lineNr, PinnedBuffer<HxScanPoint> buffer, int numberOfPointsInLine)
        {
            unsafe
            {
                // The buffer is read as consecutive HxScanPoint values, so numberOfPointsInLine
                // must not exceed the points the buffer holds.
                HxScanPoint* pScanPoint = (HxScanPoint*)(void*)buffer.PointerToMemory;
                HxScanPoint scanPoint = *pScanPoint;
                // Tilt validity is taken from the first point of the line only.
                if ((scanPoint.Status & ScanPointStatus.TiltValid) != 0)
                {
                    NumValidTiltLines++;
                }
                // Overwritten on every call, so it holds the most recent line number, not the
                // largest.
                LastLineNumber = lineNr;
                // Statistics about the scan:
                for (int j = 0; j < numberOfPointsInLine; j++)
                {
                    // Each bound is tested separately, so one point can set both min and max;
                    // points X=3 then X=-2 give maxx 3 and minx -2.
                    if (pScanPoint->X > maxx) { maxx = pScanPoint->X; }
                    if (pScanPoint->X < minx) { minx = pScanPoint->X; }
                    if (pScanPoint->Y > maxy) { maxy = pScanPoint->Y; }
                    if (pScanPoint->Y < miny) { miny = pScanPoint->Y; }
                    if (pScanPoint->Z > maxz) { maxz = pScanPoint->Z; }
                    if (pScanPoint->Z < minz) { minz = pScanPoint->Z; }
                    if (pScanPoint->Intensity > maxe) { maxe = pScanPoint->Intensity; }
                    if (pScanPoint->Intensity < mine) { mine = pScanPoint->Intensity; }
                    pScanPoint++;
                }
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static C10ScanTrailer FromStream(System.IO.BinaryReader rd)
        {
            // Fields are read in the same order ToArray writes them; the two length values are
            // read but not checked.
            C10ScanTrailer td = new C10ScanTrailer();
            {
                int len = rd.ReadInt32();  // 4 bytes
                rd.ReadSingle(); // scan rate
                td.maxx = rd.ReadSingle(); td.minx = rd.ReadSingle();
                td.maxy = rd.ReadSingle(); td.miny = rd.ReadSingle();
                td.maxz = rd.ReadSingle(); td.minz = rd.ReadSingle();
                td.maxe = rd.ReadSingle(); td.mine = rd.ReadSingle();
                td.LastLineNumber = rd.ReadInt32();
                rd.ReadInt32(); // Not our problem
                td.NumValidTiltLines = rd.ReadInt32();
                rd.ReadInt32(); // Not used
                rd.ReadInt32();
                int lenback = rd.ReadInt32();
            }
            return td;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] ToArray()
        {
            // Sixteen 4-byte values fill exactly LENGTH bytes, written little-endian by
            // BinaryWriter.
            System.IO.MemoryStream m = new System.IO.MemoryStream(LENGTH);
            System.IO.BinaryWriter writer = new System.IO.BinaryWriter(m);
            writer.Write(LENGTH);
            // The scan-rate slot is always written as zero.
            writer.Write((float)0);
            writer.Write((float)maxx); writer.Write((float)minx);
            writer.Write((float)maxy); writer.Write((float)miny);
            writer.Write((float)maxz); writer.Write((float)minz);
            writer.Write((float)maxe); writer.Write((float)mine);
            writer.Write((int)LastLineNumber);
            writer.Write((int)0); // Reserved, not our problem
            writer.Write((int)NumValidTiltLines);
            writer.Write((int)0);
            writer.Write((int)0);
            writer.Write((int)LENGTH);
            // The bytes are copied out before the writer is closed.
            byte[] bytes = m.ToArray();
            writer.Close();
            return bytes;
        }
    }
}
