/*
 * Reads a range scan blob made of a C10ScanHeader followed by NumAz equal-sized lines, and returns
 * each line as its own MemoryStream. Each line is a 4-byte line header plus NumEl HxScanPoint
 * structures. The constructor parses the header at once and derives the line size and the absolute
 * offset where the line area ends. Those offsets count from stream position 0, so they assume the
 * header starts there. GetLineStreams walks lines in stored order, while GetLineStream maps a
 * spatial line number to its stored time index through LinePosTransform and seeks there. Both
 * paths share m_currentPosition, so after a seek, sequential reads resume from the line that
 * follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;

using Alrinor.Scanning.Mathematics;

/////////////////////////////////////////////////////////////////////////////////////////
namespace Alrinor.Scanning.Measurement.C10Format
{
    public class C10RangeBlobSliceDecoder : IRangeBlobSliceDecoder
    {
        /// <summary>
        /// Bytes that precede the scan points in every line.
        /// </summary>
        public const int C10_SCANLINE_HEADER_SIZE = 4;

        private BinaryReader m_stream;
        /// <summary>
        /// Absolute offset of the next line to read; NextSegment returns null once this reaches
        /// m_totalSize.
        /// </summary>
        private long m_currentPosition;
        private readonly long m_totalSize;
        private readonly int m_lineSize;
        private bool m_disposed = false;

        //////////////////////////////////////////////////////////////////////////////////
        public C10ScanHeader Header { get; private set;}

        //////////////////////////////////////////////////////////////////////////////////
        public C10RangeBlobSliceDecoder(Stream blobSliceStream, BinaryType binType)
        {
            m_stream = new BinaryReader(blobSliceStream);
            Header = C10ScanHeader.FromStream(m_stream);
            BlobBinaryType = binType;
            // The line size depends only on NumEl, so every line in the blob has the same length.
            m_lineSize = (int)GetBlobLineSize(Header.NumEl);
            m_currentPosition = C10ScanHeader.LENGTH;
            // Covers only header plus lines, computed in long to avoid int overflow; any trailing
            // bytes counted by GetFileSize lie past this end and are never returned as a line.
            m_totalSize = C10ScanHeader.LENGTH + (long)m_lineSize * NumLinesInBlobSlice;
        }

        //////////////////////////////////////////////////////////////////////////////////
        public BinaryType BlobBinaryType { get; private set; }

        //////////////////////////////////////////////////////////////////////////////////
        public int[] StoredLineNumbers
        {
            get
            {
                // Reports every index from 0 to NumAz-1 as stored, e.g. NumAz 3 gives {0, 1, 2},
                // and NumAz 0 gives an empty array.
                int[] storedLines = new int[Header.NumAz];
                for (int i = 0; i < Header.NumAz; i++)
                {
                    storedLines[i] = i;
                }
                return storedLines;
            }
        }

        //////////////////////////////////////////////////////////////////////////////////
        public Stream GetLineStream(int lineNumber)
        {
            // Random access needs seeking; sequential GetLineStreams also works on streams that
            // cannot seek.
            if (!m_stream.BaseStream.CanSeek)
            {
                throw new InvalidOperationException("The stream cannot seek");
            }
            // Lines from FirstBackScanLine to the end form the back scan, e.g. NumAz 100 and
            // FirstBackScanLine 60 give 40 back lines.
            int backAzSize = Header.NumAz - Header.FirstBackScanLine;
            bool is_pass1;
            int azTimeIndex = LinePosTransform.LineSpatialIndexToTimeIndex(lineNumber, Header.NumAz, backAzSize, out is_pass1);
            // Lines are stored in time order, so the offset is the header length plus the time
            // index times the line size.
            long newPos = C10ScanHeader.LENGTH + (long)azTimeIndex * m_lineSize;
            m_currentPosition = m_stream.BaseStream.Seek(newPos, SeekOrigin.Begin);
            return NextSegment();
        }

        //////////////////////////////////////////////////////////////////////////////////
        public IEnumerable<Stream> GetLineStreams()
        {
            // This lazy iterator stops at the first null, meaning the end of the line area or a
            // truncated line.
            Stream line;
            while ( (line = NextSegment()) != null)
            {
                yield return line;
            }
        }

        //////////////////////////////////////////////////////////////////////////////////
        private Stream NextSegment()
        {
            // Returns null past the end instead of throwing, which ends GetLineStreams cleanly.
            if (m_currentPosition >= m_totalSize)
            {
                return null;
            }

            // The initial capacity is capped at 1 MiB, and the MemoryStream grows past it for
            // longer lines.
            Stream result = new MemoryStream(Math.Min(1 << 20, m_lineSize));

            try
            {
                int count = m_lineSize;
                // cannot have big buffers because various .NET architectures support different max-size for structs 
                // so in order that the allocation succeed we cap the buffer at MB
                byte[] buffer = new byte[Math.Min(1 << 20, count)]; 
                // Read may return fewer bytes than requested, so the loop repeats until a full
                // line is copied; a 3 MiB line with the 1 MiB buffer takes at least three reads.
                while (count != 0)
                {
                    int valueRead = Math.Min(buffer.Length, count);
                    int actualRead = m_stream.Read(buffer, 0, valueRead);
                    // A zero-byte read means the stream ended mid-line; the partial line is
                    // dropped and the caller gets null.
                    if (actualRead <= 0)
                    {
                        throw new EndOfStreamException();
                    }

                    result.Write(buffer, 0, actualRead);
                    count -= actualRead;
                }

                // Without seeking, the position advances by exactly one line, matching the
                // m_lineSize bytes just consumed.
                if (m_stream.BaseStream.CanSeek)
                {
                    m_currentPosition = m_stream.BaseStream.Position;
                }
                else
                {
                    m_currentPosition += m_lineSize;
                }
            }
            catch (EndOfStreamException)
            {
                return null;
            }

            // Rewinds so the caller reads the line from its first byte.
            result.Position = 0;
            return result;
        }

        //////////////////////////////////////////////////////////////////////////////////
        public int NumLinesInBlobSlice
        {
            get { return Header.NumAz; }
        }
        
        //////////////////////////////////////////////////////////////////////////////////
        public int NumElevation
        {
            get { return Header.NumEl; }
        }

        //////////////////////////////////////////////////////////////////////////////////
        public int NumReturns
        {
            // Each point position carries a single return in this format.
            get { return 1; }
        }


        //////////////////////////////////////////////////////////////////////////////////
        public void Dispose()
        {
            // The m_disposed flag makes repeat calls harmless, and closing the reader also closes
            // the caller's blob stream.
            if (!m_disposed)
            {
                m_stream.Close();
                m_stream = null;
                GC.SuppressFinalize(this);
                m_disposed = true;
            }
        }

        //////////////////////////////////////////////////////////////////////////////////
        ~C10RangeBlobSliceDecoder()
        {
            // An exception escaping a finalizer terminates the process, so any failure from
            // Dispose is swallowed here.
            try
            {
                Dispose();
            }
            catch { }
        }


        //////////////////////////////////////////////////////////////////////////////////
        public static long GetBlobLineSize(int numEl)
        {
            // For example, if HxScanPoint marshals to 16 bytes and numEl is 1000, each line is 4 +
            // 16000 = 16004 bytes.
            return C10_SCANLINE_HEADER_SIZE + numEl * Marshal.SizeOf(typeof(HxScanPoint));
        }


        //////////////////////////////////////////////////////////////////////////////////
        public static long GetFileSize(int numAz, int numEl)
        {
            // currently still requires a constant terminating sequence.
            return C10ScanHeader.LENGTH + numAz * GetBlobLineSize(numEl) + 68L;
        }
    }
}
