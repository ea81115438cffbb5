using System;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Common base of the range and image blob slice decoders that BlobSliceDecoderFactory creates.
    /// </summary>
    public interface IBlobSliceDecoder : IDisposable
    {
    }
}
