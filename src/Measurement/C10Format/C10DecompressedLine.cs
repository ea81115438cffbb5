using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement.C10Format
{
    /// <summary>
    /// This class implements IDecompressedLine
    /// Threads invoke DecodeLine() to decompress the compressed data in the C10ScanLine \
    /// we need for this data to be accessable. This class holds the buffers for all the decompressed data in this line, already in float format.
    /// </summary>
    public class C10DecompressedLine : IDecompressedLine, IDisposable
    {
        /// <summary>
        /// Holds the raw points of one line in file order. Back-scan lines are stored reversed.
        /// </summary>
        internal PinnedBuffer<HxScanPoint> LineBuffer; //this is where we are storing the compressed scan line
        Boolean disposed = false;
        public float[] Intensity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }	//one dimensional array of length NumPointInLine
        public float[] Az { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }			    //one dimensional array of length NumPointInLine
        public float[] El { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }			    //one dimensional array of length NumPointInLine
        public float[] Range { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }		    //one dimensional array of length NumPointInLine
        public Int32 LineSpatialIndex { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }	//azimuthal spatial index of this line
        /// <summary>
        /// The line status flags come from the last stored point, so a buffer of at least one point
        /// is required.
        /// </summary>
        public unsafe Boolean FirstScannedLine { [MethodImpl(MethodImplOptions.NoInlining)] get { unsafe { HxScanPoint* p = (HxScanPoint*)LineBuffer.PointerToMemory + NumElevations - 1; return p->ScanBegin; } } }
        public unsafe Boolean LastScannedLine { [MethodImpl(MethodImplOptions.NoInlining)] get { unsafe { HxScanPoint* p = (HxScanPoint*)LineBuffer.PointerToMemory + NumElevations - 1; return p->ScanEnd; } } }
        public unsafe Boolean BackLine { [MethodImpl(MethodImplOptions.NoInlining)] get { unsafe { HxScanPoint* p = (HxScanPoint*)LineBuffer.PointerToMemory + NumElevations - 1; return !p->FrontLine; } } }
        public Int32 NumPointInLine { [MethodImpl(MethodImplOptions.NoInlining)] get { return NumElevations; } } //same as number of elevations, NumPointInLine data elements are expected for each of Intensity, Az, El, Range 
        public Int32 NumElevations { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }  //max number of points in a scanline
        /// <summary>
        /// The setter ignores its value; the count stays 1.
        /// </summary>
        public Int32 NumReturns { [MethodImpl(MethodImplOptions.NoInlining)] get { return 1; } [MethodImpl(MethodImplOptions.NoInlining)] set { } } //number of returns we have per point, always 1 in C10 Format

        /// <summary>
        /// Constructor, we allocate memory for the C10ScanLine point data and the internal (unmanaged) buffer.
        /// </summary>
        /// <param name="numberOfElevations"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public C10DecompressedLine(Int32 numberOfElevations)
        {
            // At least one elevation is needed, because the flag properties read the last point.
            if (numberOfElevations < 1)
                throw new ArgumentOutOfRangeException("numberOfElevations");
            LineBuffer = new PinnedBuffer<HxScanPoint>(numberOfElevations);
            NumElevations = numberOfElevations;
            Az = new Single[NumPointInLine];
            El = new Single[NumPointInLine];
            Range = new Single[NumPointInLine];
            Intensity = new Single[NumPointInLine];
            // Stays -1 until ReadLine reads the index from the stream.
            LineSpatialIndex = -1;      // set invalid.
        }

        /// <summary>
        /// Cloning constructor. After the new object is created, the point arrays are shared with the other line.
        /// </summary>
        /// <param name="other"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public C10DecompressedLine(C10DecompressedLine other)
        {
            // The arrays are shared, not copied, so decoding into either line changes both.
            // LineBuffer gets its own memory, with the other line's raw points copied into it.
            LineSpatialIndex = other.LineSpatialIndex;
            NumElevations = other.NumElevations;
            LineBuffer = new PinnedBuffer<HxScanPoint>(NumElevations);
            if (other.LineBuffer != null)
                Array.Copy((Byte[])other.LineBuffer, (Byte[])LineBuffer, LineBuffer.LengthInBytes);
            Az = other.Az;
            El = other.El;
            Range = other.Range;
            Intensity = other.Intensity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual IDecompressedLine ShallowCopy()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This method decodes a single point. This method is called by the streaming code to get a single point.
        /// </summary>
        /// <param name="resultPointIndex"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public unsafe Boolean DecodePoint(Int32 resultPointIndex)
        {
            if (resultPointIndex < 0 || resultPointIndex >= NumElevations)
                throw new ArgumentOutOfRangeException("resultPointIndex");
            var p = (HxScanPoint*)LineBuffer.PointerToMemory + resultPointIndex;
            // Back-scan points are stored reversed, so the index is mirrored. With NumElevations
            // 5, result index 1 reads stored point 3. The direction is taken from the point at the
            // requested index.
            if(!p->FrontLine)  // get the good line in back scans, just like front scans
                p = (HxScanPoint*)LineBuffer.PointerToMemory + NumElevations - resultPointIndex - 1;
            
            // Squared horizontal distance, shared by the elevation and range formulas.
            float hDist2 = (p->X) * (p->X) + (p->Y) * (p->Y);
            // nothing we can do with this point. let the user know.
            if (!p->IsValid)
            {
                Az[resultPointIndex] = 0;
                El[resultPointIndex] = 0;
                // Range and Intensity of -1 mark a point with no measurement; Az and El are
                // zeroed.
                Range[resultPointIndex] = -1;
                Intensity[resultPointIndex] = -1;
                return false;
            }

            // Argument order (X, Y) measures azimuth from +Y toward +X. For example, X = 1, Y = 0
            // gives π/2.
            Az[resultPointIndex] = (Single)Math.Atan2(p->X, p->Y);
            // Elevation is measured from the horizontal plane. For the point (3, 4, 12), the
            // horizontal distance is 5, range is 13, and El = atan2(12, 5).
            El[resultPointIndex] = (Single)Math.Atan2(p->Z, Math.Sqrt(hDist2));
            Range[resultPointIndex] = (Single)Math.Sqrt(hDist2 + (p->Z) * (p->Z));
            Intensity[resultPointIndex] = p->Intensity;
            return true;
        }

        /// <summary>
        /// This method decodes the line, storing each point as float data in float arrays
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public unsafe void DecodeLine()
        {
            // frontscan or backscan? This conditional decision applies to all points in a line.
            var p = (HxScanPoint*)LineBuffer.PointerToMemory;
            // The direction is read once from the first stored point and applied to every point of
            // the line.
            Boolean frontScan = p->FrontLine;

            for (Int32 pointNum = 0; pointNum < NumPointInLine; pointNum++)
            {
                HxScanPoint* hxpnt;
                if (frontScan)
                    hxpnt = (HxScanPoint*)LineBuffer.PointerToMemory + pointNum;
                else
                    hxpnt = (HxScanPoint*)LineBuffer.PointerToMemory + NumElevations - pointNum - 1;

                if (hxpnt->IsValid)
                {
                    float hDist2 = (hxpnt->X) * (hxpnt->X) + (hxpnt->Y) * (hxpnt->Y);
                    Az[pointNum] = (Single)Math.Atan2(hxpnt->X, hxpnt->Y);
                    El[pointNum] = (Single)Math.Atan2(hxpnt->Z, Math.Sqrt(hDist2));
                    Range[pointNum] = ((Single)Math.Sqrt(hDist2 + (hxpnt->Z) * (hxpnt->Z)));
                    Intensity[pointNum] = hxpnt->Intensity;
                }
                else
                {
                    // nothing we can do with this point. let the user know.
                    Az[pointNum] = 0;
                    El[pointNum] = 0;
                    Range[pointNum] = -1;
                    Intensity[pointNum] = -1;
                }
            }
        }

        /// <summary>
        /// This method reads one compressed line of data (bytes) into a stream. we do not parse this line yet, it is compressed in the stream.
        /// </summary>
        /// <param name="lineStream"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReadLine(Stream lineStream)
        {
            //read the spatial index. this is the first element in the file.
            lineStream.Read(LineBuffer.Buffer, 0, 4);
            LineSpatialIndex = BitConverter.ToInt32(LineBuffer.Buffer, 0);

            //read the the rest of the line byte by byte to the internal buffer
            for (Int32 numBytesRead = 0; numBytesRead != LineBuffer.LengthInBytes; )
            {
                Int32 n = lineStream.Read((Byte[])LineBuffer, numBytesRead, LineBuffer.LengthInBytes - numBytesRead);
                // A return of 0 means the stream ended mid-line.
                if (n == 0)
                    throw new InvalidDataException("could not read a full line");
                numBytesRead += n;
            }
        }

        /// <summary>
        /// disposing the line buffer, no other unmanaged objects in this class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // The guard makes repeated Dispose calls harmless. SuppressFinalize stops the
            // finalizer from running after an explicit Dispose.
            if (!disposed)
            {
                if (LineBuffer != null)
                    LineBuffer.Dispose();
                LineBuffer = null;
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }

        /// <summary>
        /// finalize = safe, in case dispose was not called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        ~C10DecompressedLine() { try { Dispose(); } catch { } }

        public Int32 LineIndex { [MethodImpl(MethodImplOptions.NoInlining)] get { throw new NotImplementedException(); } }

        public Face LineFace { [MethodImpl(MethodImplOptions.NoInlining)] get { throw new NotImplementedException(); } }
    }
}
