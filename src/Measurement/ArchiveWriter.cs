/*
 * Writes named entries into an archive stream: first a metadata block carrying the name, then the
 * content, either copied from a stream or written as a byte block. Each added entry is traced at
 * verbose level; TRACE is defined so these trace calls compile.
 */
#define TRACE

namespace Alrinor.Scanning.Measurement
{
    using System.Diagnostics;
    using System.IO;
    using System.Text;

    internal class ArchiveWriter : System.IO.BinaryWriter
    {
        private static readonly TraceSource s_trace = new TraceSource("ArchiveWriter");

        public ArchiveWriter(System.IO.Stream archiveStream)
            : base(archiveStream)
        {
        }

        public void Write(string streamName, System.IO.Stream stream)
        {
            ArchiveFormat.WriteMetaDataBlock(this, streamName);
            ArchiveFormat.WriteStream(this, stream);
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "Added object to archive: {0}", streamName);
        }

        public void Write(string streamName, string data)
        {
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(data);
            // Strings are stored as UTF-8, and the size passed is the encoded byte count, not the
            // character count.
            Write(streamName, buffer, (ulong)buffer.Length);
        }

        public void Write(string streamName, byte[] buffer, ulong bufferSize)
        {
            ArchiveFormat.WriteMetaDataBlock(this, streamName);
            ArchiveFormat.WriteDataBlock(this, buffer, bufferSize);
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "Added object to archive: {0}", streamName);
        }
    }
}
