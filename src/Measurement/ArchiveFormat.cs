/*
 * Defines a block-based binary archive and the BinaryWriter and BinaryReader extensions that write
 * and walk it. An object is a Meta block naming its stream, followed by data blocks and a single
 * closing DataEnd byte. A data block's type byte X, from 0 to 20, is followed by exactly 2^X
 * payload bytes. Writers split any length into descending power-of-two blocks. Readers take the
 * type with ReadBlockType, read the name with ReadMetaDataBlockContent, and can skip the data with
 * SeekReadTillEndOfObject.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace Alrinor.Scanning.Measurement
{
    public static class ArchiveFormat
    {
        // Block type and associated configuration
        public enum BlockType : byte
        {
            /// <summary>
            /// Each data value is the base-2 logarithm of its payload length, so Data1MB = 20 means
            /// 1,048,576 bytes. DataEnd is 21 and Meta is 22.
            /// </summary>
            Data1B = 0,
            Data2B,
            Data4B,
            Data8B,
            Data16B,
            Data32B,
            Data64B,
            Data128B,
            Data256B,
            Data512B,
            Data1KB,
            Data2KB,
            Data4KB,
            Data8KB,
            Data16KB,
            Data32KB,
            Data64KB,
            Data128KB,
            Data256KB,
            Data512KB,
            Data1MB,
            DataEnd,
            Meta
        }

        public enum MetaDataType : byte
        {
            Path = 0x00,
            Json
        }

        #region Public methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteMetaDataBlock(this BinaryWriter writer, string streamName)
        {
            writer.Write((byte)BlockType.Meta);
            byte[] pathBytes = Encoding.UTF8.GetBytes(streamName);
            // The length counts the type byte plus the UTF-8 path bytes. For example, "ab" writes
            // 0x16, then 3 as a little-endian uint, then 0x00 and the two bytes.
            writer.Write((uint)(pathBytes.Length + 1));
            writer.Write((byte)MetaDataType.Path);
            writer.Write(pathBytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteStream(this BinaryWriter archiveWriter, Stream stream)
        {
            const int blockSize = 1048576; // 1 MB.
            var chunk = new byte[blockSize];


            // Copies from the stream's current position to its end, so the stream must report
            // Length. Each pass reads at most 1 MB.
            while (stream.Position != stream.Length)
            {
                int bytesRead = stream.Read(chunk, 0, chunk.Length);
                int chunkStartIndex = 0;
                int writerBlockTypeIndex = (int)BlockType.Data1MB;

                while (bytesRead > 0)
                {
                    int writerBlockSize = 1 << writerBlockTypeIndex;

                    // Picks the largest power of two not above the remaining count. The index only
                    // falls, because what remains after a block is always smaller than that block.
                    // For example, 1000 bytes go out as types 9, 8, 7, 6, 5 and 3
                    // (512+256+128+64+32+8).
                    while (writerBlockSize > bytesRead)
                    {
                        --writerBlockTypeIndex;
                        writerBlockSize = 1 << writerBlockTypeIndex;
                    }
                    

                    archiveWriter.Write((byte)writerBlockTypeIndex); // 2^X|X in [0,20]
                    archiveWriter.Write(chunk, chunkStartIndex, writerBlockSize); // data
                    chunkStartIndex += writerBlockSize;
                    bytesRead -= writerBlockSize;
                }
            }

            archiveWriter.Write((byte)BlockType.DataEnd); // EOD
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteDataBlock(this BinaryWriter archiveWriter, byte[] streamDataBlockBuffer,
            ulong streamDataBlockBufferSize)
        {
            int streamDataBlockBufferOffset = 0;


            while (streamDataBlockBufferSize > 0)
            {
                // The search restarts at 1 MB for every block because the size here may exceed 1
                // MB. A size of zero writes only the DataEnd byte.
                int writerBlockTypeIndex = (int)BlockType.Data1MB;
                int writerBlockSize = 1 << writerBlockTypeIndex;
                while ((ulong)writerBlockSize > streamDataBlockBufferSize)
                {
                    --writerBlockTypeIndex;
                    writerBlockSize = 1 << writerBlockTypeIndex;
                }

                //Block:  BLOCKTYPE(1bytes) DATA(?bytes)
                archiveWriter.Write((byte)writerBlockTypeIndex); //2^X|X in [0,20]
                archiveWriter.Write(streamDataBlockBuffer, streamDataBlockBufferOffset, writerBlockSize); //Data
                streamDataBlockBufferOffset += writerBlockSize;
                streamDataBlockBufferSize -= (ulong)writerBlockSize;
            }

            //EOD
            archiveWriter.Write((byte)BlockType.DataEnd);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BlockType ReadBlockType(this BinaryReader archiveReader)
        {
            // No check is made, so bytes above 22 come back as undefined enum values.
            var blockType = archiveReader.ReadByte();
            return (BlockType)blockType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReadMetaDataBlockContent(this BinaryReader archiveReader, ref string streamName)
        {
            // Expects the Meta type byte to be consumed already, for example by ReadBlockType.
            var dataSize = archiveReader.ReadUInt32(); // metadata type + metadata content

            var metaDataType = archiveReader.ReadByte();
            if (metaDataType != (byte)MetaDataType.Path)
            {
                throw new ArchiveMalformedException("Unsupported metadata type.");
            }

            if (dataSize < 1)
            {
                throw new ArchiveMalformedException("Invalid metadata size.");
            }

            uint contentSize = dataSize - 1;
            var baseStream = archiveReader.BaseStream;
            // Rejects sizes that can't fit an int, or that exceed the bytes left on a seekable
            // stream, before the buffer is allocated.
            if (contentSize > int.MaxValue ||
                (baseStream.CanSeek && contentSize > baseStream.Length - baseStream.Position))
            {
                throw new ArchiveMalformedException("Invalid metadata size.");
            }

            var dataBytes = archiveReader.ReadBytes((int)contentSize);
            streamName = Encoding.UTF8.GetString(dataBytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SeekReadTillEndOfObject(this BinaryReader archiveReader)
        {
            // Returns without consuming anything at end of stream or when the next object's Meta
            // block starts, which leaves the reader on that block.
            var nextType = archiveReader.PeekChar();
            if (nextType == -1 || nextType == (byte)BlockType.Meta)
            {
                return;
            }

            byte blockType;
            do
            {
                blockType = archiveReader.ReadByte(); // [0x0,0x14]
                if (blockType == (byte)BlockType.DataEnd)
                {
                    return;
                }

                // Skips the payload without reading it. For example, types 9, 3 then 21 skip 512
                // and 8 bytes and stop just after the DataEnd byte.
                var blockSize = 1 << blockType;
                archiveReader.BaseStream.Seek(blockSize, SeekOrigin.Current);
            } while (blockType != (byte)BlockType.DataEnd && !archiveReader.EndOfStream());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EndOfStream(this BinaryReader reader)
        {
            var stream = reader.BaseStream;
            // Needs a seekable stream, since it compares Position with Length.
            return stream.Position == stream.Length;
        }
        #endregion
    }

    public class ArchiveMalformedException : Exception
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ArchiveMalformedException(string message) : base(message)
        {
        }
    }
}
