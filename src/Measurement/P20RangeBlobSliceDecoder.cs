using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Alrinor.Scanning.Mathematics;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// This class enable decoding of P20 range blob slice created by any version of the P20 service (prior to 2.0).
    /// </summary>
    /// <remarks>
    /// <para>The BlobSlice is a data format that has its origin in the 2006 low-level format, which was distributed in several files.
    /// With the advent of the .blobslice format, these files where packed into one single unit of data delivered in some kind of smart packaging format.
    /// Although the smart element can change often, P20 wanted to provide a decoding intrastructure for its client, but not to tie them to any specific
    /// version of the data stream/format.
    /// The purpose of these classes is to
    /// <list type="bullet">
    /// <listheader>once a data stream is found to be a blobslice (which can be checked inside the stream, to be even more decoupled from external information!)</listheader>
    /// <item>looking into the interior of the smart format to retrieve details about the content, e.g. how many lines (as blobs) it contains</item>
    /// <item>extraction of any line (blob)</item>
    /// </list>
    /// and in doing so freeing this API from worrying about any changes to the smart element, as this is the responsibility of the RangeCaptureDataSource as producer.</para>
    /// </remarks>
    [Obfuscation(Feature = "controlflow",Exclude=true)]
    public class P20RangeBlobSliceDecoder : IRangeBlobSliceDecoder
    {
        /// <summary>
        /// Open up a new blobslice decoder
        /// </summary>
        /// <param name="blobSliceStream"></param>
        /// <param name="binType"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public P20RangeBlobSliceDecoder(Stream blobSliceStream, BinaryType binType)
        {
            // Closing this reader in Dispose also closes the stream passed in, so the decoder owns
            // that stream.
            _blobSliceStreamReader = new BinaryReader(blobSliceStream);
            // The header must be read before any line; it leaves the stream at the lowest line
            // offset, where sequential reading begins.
            ReadeHeader();
            BlobBinaryType = binType;
        }

        /// <summary>
        /// Read the header of a blobslice - this provides the number of line in the blobslice as well as the point where each line starts in the stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadeHeader()
        {
            long extraDataLength = 0; // shall count the amount of data being part of the header but not having a position as line, this eventually includes the padding!

            // Header layout: three Int32 counts (12 bytes), then an Int32 line number and an Int64
            // offset (12 bytes) per line, then padding up to the first line. The counts are taken
            // as they are.
            NumElevation = _blobSliceStreamReader.ReadInt32();
            NumReturns = _blobSliceStreamReader.ReadInt32();
            NumLinesInBlobSlice = _blobSliceStreamReader.ReadInt32();

            extraDataLength += 3*4; 
            
            // A zero or negative line count reads no table and skips no padding; with an empty
            // position table no lines are then returned.
            if (0 < NumLinesInBlobSlice)
            {
                long minLineOffset = long.MaxValue;

                for (int i = 0; i < NumLinesInBlobSlice; i++)
                {
                    int lineNumber = _blobSliceStreamReader.ReadInt32();
                    long lineStreamOffset = _blobSliceStreamReader.ReadInt64();

                    // Offsets need not be in order, so the smallest one marks where line data
                    // starts. Offsets count from the start of the header.
                    minLineOffset = Math.Min(lineStreamOffset, minLineOffset);
                    // A line number listed twice makes Add throw, which fails construction.
                    _lineFilePositions.Add(lineNumber, lineStreamOffset);

                    extraDataLength += 12; // int + long is data being part of the header but not having a position
                }

                // For example, two lines give 12 + 2 × 12 = 36 header bytes; with the lowest
                // offset at 64, 28 padding bytes are skipped.
                long remainingBytesToRead = minLineOffset - extraDataLength;
                byte[] buffer = new byte[Math.Min(1024, remainingBytesToRead)];

                // Padding is read and discarded rather than sought past, so non-seekable streams
                // work too; running out of data before the first line throws.
                while (remainingBytesToRead > 0)
                {
                    int readBytes = _blobSliceStreamReader.Read(buffer, 0, (int) Math.Min(remainingBytesToRead, buffer.Length));
                    if (readBytes == 0)
                    {
                        throw new EndOfStreamException();
                    }
                    remainingBytesToRead -= readBytes;
                }
            }
        }

        /// <summary>
        /// Get the line numbers stored in the blobslice.
        /// </summary>
        public int[] StoredLineNumbers
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _lineFilePositions.Keys.ToArray();
            }
        }

        private BinaryReader _blobSliceStreamReader;

        private bool disposed = false;
        private bool _lineFormatWithProtectionHeader;
        private readonly Dictionary<int, long> _lineFilePositions = new Dictionary<int, long>();
        /// <summary>
        /// The binary type of use streams. Either the stream can be seeked or it cannot.
        /// </summary>
        public BinaryType BlobBinaryType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
        
        /// <summary>
        /// Dispose all resources held by this instance of blobslice decoder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Closing the reader closes the underlying stream; the flag makes repeated calls do
            // nothing.
            if (!disposed)
            {
                _blobSliceStreamReader.Close();
                _blobSliceStreamReader = null;
                GC.SuppressFinalize(this);
                disposed = true;
            }
        }
        
        /// <summary>
        /// destructor
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        ~P20RangeBlobSliceDecoder()
        {
            try
            {
                Dispose();
            }
            catch
            {
                // nothing to do here - destructor should not throw any exception, because it may destabilize the Garbage Collector
                // https://msdn.microsoft.com/en-us/library/6tyztbp7.aspx "General Best Practices"
            }
        }

        /// <summary>
        /// Get the stream for the specified line - the stream can be used to allocate a line buffer depending on use type.
        /// </summary>
        /// <param name="lineNumber"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream GetLineStream(int lineNumber)
        {
            // check if being used properly
            if (!_blobSliceStreamReader.BaseStream.CanSeek)
            {
                throw new InvalidOperationException("The stream cannot seek");
            }

            // Any failure below, including an unknown line number, yields null rather than an
            // exception; only a non-seekable stream throws.
            try
            {
                // For an unknown line number this seeks to the end, so the next read hits end of
                // stream and null is returned.
                SeekToLine(lineNumber);

                return GetNextLineStream();
            }
            catch (EndOfStreamException)
            {
            }
            catch(Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Get the streams for all the lines in the blobslice - this can be used to allocate line buffers depending on how the streams will be used.
        /// The implementation walks throu the stream and provides one line data stream at a time.
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<Stream> GetLineStreams() 
        {
            // Lines are read one after another from the current position; nothing is read until
            // enumeration starts.
            Stream lineStream = null;
            bool trySkippidingByMagicWord = false;
            do
            {
                lineStream = null;
                try
                {
                    // After an error in the protected format, bytes are scanned up to the next
                    // sync word and reading resumes there. The flag stays set until a line is
                    // read, so repeated errors keep scanning until end of stream.
                    if(_lineFormatWithProtectionHeader && trySkippidingByMagicWord)
                    {
                        SeekToNextMagic();
                        lineStream = GetNextLineWithProtectionHeader();
                        trySkippidingByMagicWord = false;
                    }
                    else
                    {
                        lineStream = GetNextLineStream();
		            }
                    // A null stream, from an empty position table or a zero payload length, ends
                    // the enumeration.
                    if (lineStream == null)
                    {
                        break;
                    }
                }
                catch (EndOfStreamException)
                {
                    // End of stream ends the enumeration normally, also while scanning for the
                    // sync word.
                    break;
                } 
                catch(Exception)
                {
                    // Only the protected format can resynchronize; any other read error, such as a
                    // bad length in the unprotected format, ends the enumeration.
                    if(_lineFormatWithProtectionHeader)
                    {
                        trySkippidingByMagicWord = true;
                        continue;
                    }
                    break;
                }
                
                yield return lineStream;
            } while(true);
        }

        /// <summary>
        /// sanity-seek for the lines magic byte sequence in the stream to ensurem that the
        /// stream is synced
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SeekToNextMagic()
        {
            var lineSyncMagicWord = _blobSliceStreamReader.ReadUInt32();
            while (lineSyncMagicWord != P20DecompressedLine.SyncMagic)
            {
                // Slides a four-byte window one byte at a time. Putting the new byte in the high
                // bits keeps the little-endian order that ReadUInt32 uses. On return the stream is
                // just past the sync word, where the length field follows.
                lineSyncMagicWord = lineSyncMagicWord >> 8 | (uint)_blobSliceStreamReader.ReadByte() << 24;
            }
        }

        /// <summary>
        /// gets the next line stream. we expect this to be at the beginning of a lines blob - this will be the case if the stream has just been opened, or if the 
        /// index of the stream was explicitly set to start at a lines blob
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Stream GetNextLineStream()
        {
            // check if being used per se
            if (_lineFilePositions.Count == 0)
            {
                return null;
            }

            // The first four bytes are either the sync word, for the protected format, or the
            // line's total length, for the unprotected one.
            var lineSyncMagicWord = _blobSliceStreamReader.ReadUInt32();
            // Once one protected line has been seen, every following line must start with the sync
            // word; the exception lets GetLineStreams resynchronize.
            if (_lineFormatWithProtectionHeader && lineSyncMagicWord != P20DecompressedLine.SyncMagic)
            {
                throw new InvalidDataException("Stream out of sync");
            }
            if (lineSyncMagicWord == P20DecompressedLine.SyncMagic)
            {
                _lineFormatWithProtectionHeader = true;
                return GetNextLineWithProtectionHeader();
            }
            // In the unprotected format this length counts its own four bytes.
            int lineLengthPayload = (int)lineSyncMagicWord;
            return GetNextLineWithoutProtectionHeader(lineLengthPayload);
        }

        /// <summary>
        /// Attempt to delimit the next line by reading the protection header.
        /// This allows the allocation of the buffer required to hold the line data to be allocated
        /// before the line is downloaded.
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream GetNextLineWithProtectionHeader()
        {
            // Protected layout: sync word (4), payload length (4), CRC-8 of the length bytes (1),
            // timestamp (4), payload. The sync word has already been consumed here.
            int lineLengthPayload = _blobSliceStreamReader.ReadInt32();
            byte[] lineLengthBytes = BitConverter.GetBytes(lineLengthPayload);

            // The checksum covers only the length, not the payload.
            byte chksum8Now = CRCCalculator.Crc8(lineLengthBytes, 0, lineLengthBytes.Length);
            byte chksum8 = _blobSliceStreamReader.ReadByte();

            if (chksum8Now != chksum8)
            {
                throw new InvalidDataException("Line data is corrupt");
            }

            uint timestamp_sec_since_1970 = _blobSliceStreamReader.ReadUInt32();

            // A zero length still consumes the remaining 9 header bytes, then returns null.
            if (lineLengthPayload == 0)
            {
                return null;
            }
            else
            {
                // Rejects lengths whose total with the 13-byte header would overflow an Int32, and
                // on seekable streams lengths beyond the remaining data, before allocating.
                ValidateLineLength(lineLengthPayload, 4 + 4 + 4 + 1);
                // The returned stream repeats the full header before the payload; a 100-byte
                // payload gives a 113-byte buffer with the payload at offset 13.
                byte[] data = new byte[lineLengthPayload + 4 + 4 + 4 + 1];
                BinaryWriter dataWriter = new BinaryWriter(new MemoryStream(data));
                dataWriter.BaseStream.SetLength(data.Length);
                dataWriter.Write(P20DecompressedLine.SyncMagic);
                dataWriter.Write(lineLengthPayload);
                dataWriter.Write(chksum8);
                dataWriter.Write(timestamp_sec_since_1970);

                int remainingBytesOfLinePayload = lineLengthPayload;
                while (remainingBytesOfLinePayload != 0)
                {
                    // Reads straight into the array at the writer's position, so that position is
                    // advanced by hand.
                    int readBytes = _blobSliceStreamReader.Read(data, (int)dataWriter.BaseStream.Position, remainingBytesOfLinePayload);
                    if (readBytes == 0)
                    {
                        // A plain Exception rather than EndOfStreamException, so in GetLineStreams
                        // it triggers resynchronization, not a clean stop.
                        throw new Exception(string.Format("Reading error (total {0}, remaining {1})", lineLengthPayload, remainingBytesOfLinePayload));
                    }
                    dataWriter.BaseStream.Position += readBytes;
                    remainingBytesOfLinePayload -= readBytes;
                }
                // Closing the writer closes its MemoryStream; a new stream over the same array is
                // returned, positioned at 0.
                dataWriter.Close();

                return new MemoryStream(data);
            }
        }

        /// <summary>
        /// Given a length of a line to be expected, this function delimits just that.  Using this function means that the few bytes of Crc are colating, but
        /// these are buffered in from the file stream anyway since a FiloStream wrapper buffers the IO calls.
        /// This function is what allows the loading of a BlobSlice from a Http source without needing lots of seeks.
        /// </summary>
        /// <param name="lineContentLengthInBytes"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream GetNextLineWithoutProtectionHeader(int lineContentLengthInBytes)
        {
            // The length includes its own four bytes, so the payload is four less; the long cast
            // keeps the subtraction from overflowing for int.MinValue. A header of 8 keeps length
            // + 4 within Int32.
            ValidateLineLength((long)lineContentLengthInBytes - sizeof(int), 2 * sizeof(int));
            // The output starts with the length field again, followed by the bytes read; a length
            // of 1000 reads 996 bytes after it.
            byte[] data = new byte[lineContentLengthInBytes + sizeof(int)];
            BinaryWriter dataWriter = new BinaryWriter(new MemoryStream(data));
            dataWriter.BaseStream.SetLength(data.Length);
            dataWriter.Write(lineContentLengthInBytes);

            int remainingBytesOfLinePayload = lineContentLengthInBytes - sizeof(int);

            // Copies through a chunk of at most 1 MiB; a length of exactly 4 reads nothing.
            byte[] buffer = new byte[Math.Min(1024 * 1024, remainingBytesOfLinePayload)];

            while (remainingBytesOfLinePayload != 0)
            {
                int readLength = Math.Min(buffer.Length, remainingBytesOfLinePayload);
                int readBytes = _blobSliceStreamReader.Read(buffer, 0, readLength);
                if (readBytes == 0)
                {
                    // Same plain Exception as the protected path, but GetLineStreams stops here,
                    // since this format has no sync word to resynchronize on.
                    throw new Exception(string.Format("Reading error (total {0}, remaining {1})", lineContentLengthInBytes, remainingBytesOfLinePayload));
                }
                dataWriter.Write(buffer, 0, readBytes);
                remainingBytesOfLinePayload -= readBytes;
            }
            dataWriter.Close();

            return new MemoryStream(data);
        }

        /// <summary>
        /// Check that a line payload length read from the stream is usable and, for seekable streams, fits into the remaining data.
        /// </summary>
        /// <param name="payloadLength"></param>
        /// <param name="headerLength"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateLineLength(long payloadLength, int headerLength)
        {
            // A negative length, or one whose sum with the header would overflow Int32, is
            // rejected before any allocation.
            if (payloadLength < 0 || payloadLength > int.MaxValue - headerLength)
            {
                throw new InvalidDataException("Invalid line length");
            }
            Stream baseStream = _blobSliceStreamReader.BaseStream;
            // Only seekable streams can report the remaining data; non-seekable streams get just
            // the range check.
            if (baseStream.CanSeek && payloadLength > baseStream.Length - baseStream.Position)
            {
                throw new InvalidDataException("Line length exceeds stream data");
            }
        }

        /// <summary>
        /// Move the stream to the beginning of the line
        /// </summary>
        /// <param name="lineNumber"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SeekToLine(int lineNumber)
        {
            if (!_blobSliceStreamReader.BaseStream.CanSeek)
            {
                throw new InvalidOperationException("The stream cannot seek");
            }
            if (!_lineFilePositions.ContainsKey(lineNumber))
            {
                // can't find line, but we are not supposed to raise an exception here - set the position to be not within the blobslice entirely
                _blobSliceStreamReader.BaseStream.Seek(0, SeekOrigin.End);

                // let the client handle this - in the particular use seen in Gateway, the missing line indicates that it has no points atpm
                return;
            }
            var lineStartPosition = _lineFilePositions[lineNumber];
            _blobSliceStreamReader.BaseStream.Seek(lineStartPosition, SeekOrigin.Begin);
        }
        /// <summary>
        /// get the lines stored in the blobslice
        /// </summary>
        public int NumLinesInBlobSlice
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// The number of elevations
        /// </summary>
        public int NumElevation {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; 
        }


        /// <summary>
        /// The number of pulse returns
        /// </summary>
        public int NumReturns {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; 
        }
        
    }
}
