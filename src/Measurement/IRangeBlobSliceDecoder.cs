/*
 * Extends blob slice decoding for range data by exposing the slice's line, elevation and return
 * counts, and by giving streams either for one line by number or for all lines as an enumeration.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace Alrinor.Scanning.Measurement
{
    public interface IRangeBlobSliceDecoder :IBlobSliceDecoder
    {
        BinaryType BlobBinaryType { get; }
        int[] StoredLineNumbers { get; }
        int NumLinesInBlobSlice { get; }
        int NumElevation { get; }
        int NumReturns { get; }
        Stream GetLineStream(int lineNumber);
        IEnumerable<Stream> GetLineStreams();
    }
}
