/*
 * Serializes a PixelMatrix to and from the stream given at construction: width, height and format
 * as a header, followed by the raw pixel bytes. Decode reads the header back as three 32-bit
 * unsigned values, resizes the caller's matrix to match, then fills its Data buffer, so reads must
 * follow the order of writes.
 */
using System.IO;
using System.Runtime.CompilerServices;

using Alrinor.Scanning.Measurement.Data;

namespace Alrinor.Scanning.Measurement.Decoders
{
    public class PixelMatrixCodec
    {
        public const int Version = 1;
        /// <summary>
        /// Three 4-byte header fields: width, height and format, as Decode reads them.
        /// </summary>
        public const int HeaderSize = 12;

        private Stream innerStream;

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PixelMatrixCodec(Stream stream)
        {
            innerStream = stream;
        }

        #endregion

        #region public methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Encode(PixelMatrix pixelMatrix)
        {
            BinaryWriter bw = new BinaryWriter(innerStream);
            bw.Write(pixelMatrix.Width);
            bw.Write(pixelMatrix.Height);
            bw.Write((uint)pixelMatrix.Format);
            bw.Write(pixelMatrix.Data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Decode(PixelMatrix pixelMatrix)
        {
            // in all cases we need to create Reader
            BinaryReader br = new BinaryReader(innerStream);

            // read a pixel matrix from stream and store it in object to return
            uint width = br.ReadUInt32();
            uint height = br.ReadUInt32();
            PixelFormat format = (PixelFormat)br.ReadUInt32();
            pixelMatrix.Resize(width, height, format);
            // The payload length comes from the resized matrix, not from the stream, so it follows
            // the header's width, height and format.
            int bytesCount = pixelMatrix.CalculatePixelMatrixSizeInBytes();
            // ReadBytes returns fewer bytes near the end of the stream, and only those are copied
            // into Data.
            br.ReadBytes(bytesCount).CopyTo(pixelMatrix.Data, 0);
            return true;
        }
        #endregion
    }
}
