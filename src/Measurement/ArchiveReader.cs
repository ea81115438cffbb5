/*
 * Reads an archive as a series of objects, one per MoveNext call, using the ArchiveFormat helpers
 * on this reader's own underlying stream. Each object is a Meta block giving its name, then data
 * blocks up to a DataEnd block. All of an object's data is copied into a fresh MemoryStream,
 * rewound to its start, which CurrentStream then returns together with CurrentStreamName.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Alrinor.Scanning.Measurement
{
    public class ArchiveReader : BinaryReader
    {
        #region Construction / Destruction

        public ArchiveReader(Stream archiveStream)
         : base(archiveStream)
        {
        }

        #endregion Construction / Destruction

        #region Public methods

        /// <summary>
        /// Both accessors return null until MoveNext has got past its first Meta block.
        /// </summary>
        public string CurrentStreamName()
        {
            return m_sCurrentStreamName;
        }

        public Stream CurrentStream()
        {
            return m_pCurrentStream;
        }

        public bool MoveNext()
        {
            // Check if the data in the current stream has been read
            if (m_pCurrentStream != null && m_pCurrentStream.Position != m_pCurrentStream.Length)
            {
                // If the caller left the previous object partly read, its buffer is moved to its
                // end and ArchiveFormat.SeekReadTillEndOfObject is run on this reader before the
                // next block type is read.
                m_pCurrentStream.Position = m_pCurrentStream.Length;
                m_tracer.TraceInformation("Object from archive not read completely: {0}, seeking to the beginning of the next object.", m_sCurrentStreamName);
                ArchiveFormat.SeekReadTillEndOfObject(this);
            }

            try
            {
                ArchiveFormat.BlockType type = ArchiveFormat.ReadBlockType(this);

                // An object must start with a Meta block; anything else aborts with a plain
                // Exception rather than returning false.
                if (type != ArchiveFormat.BlockType.Meta)
                {
                    m_tracer.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Invalid archive");
                    throw new Exception("Invalid archive");
                }

                ArchiveFormat.ReadMetaDataBlockContent(this, ref m_sCurrentStreamName);
                m_pCurrentStream = new MemoryStream();

                ArchiveFormat.BlockType dataBlockType;

                UInt64 iByteCount = 0;

                do
                {
                    dataBlockType = ArchiveFormat.ReadBlockType(this);

                    if (dataBlockType == ArchiveFormat.BlockType.Meta)
                    {
                        throw new ArchiveMalformedException("Invalid block type read.");
                    }

                    // A data block type doubles as a size exponent: type value 10 gives 1 << 10 =
                    // 1024 bytes. Meta is rejected first, and values above 21 are rejected before
                    // the shift.
                    if ((byte)dataBlockType > 21)
                    {
                        throw new ArchiveMalformedException("Invalid data block type read. BlockSize larger than 1MB.");
                    }

                    if (dataBlockType != ArchiveFormat.BlockType.DataEnd)
                    {
                        int blockSize = 1 << (byte)dataBlockType;
                        var data = new byte[blockSize];

                        // BinaryReader.Read can return fewer bytes than asked for near the end of
                        // the stream, so a short block is reported as a read error.
                        int toread = Read(data, 0, blockSize);
                        if (toread != blockSize)
                        {
                            throw new Exception("Read Error");
                        }

                        m_pCurrentStream.Write(data, 0, blockSize);
                        iByteCount += (UInt64)blockSize;
                    }
                }
                while (dataBlockType != ArchiveFormat.BlockType.DataEnd);

                m_pCurrentStream.Seek(0, SeekOrigin.Begin);
                return true;
            }
            catch (EndOfStreamException)
            {
                // Only an EndOfStreamException ends the archive normally; the other exceptions
                // thrown above propagate to the caller.
                m_tracer.TraceInformation("Archive-End reached.");
                return false;
            }
        }

        #endregion Public methods

        #region Data Members

        private static readonly TraceSource m_tracer = new TraceSource("ArchiveWriter");

        private string m_sCurrentStreamName;
        private Stream m_pCurrentStream;

        #endregion  Data Members
    }
}
