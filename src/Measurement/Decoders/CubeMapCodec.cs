/*
 * Serializes a cube map as its faces, written one after another through a single PixelMatrixCodec,
 * and reads them back in the same face order, so Encode and Decode must agree on NumOfFaces and on
 * that order.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement.Decoders
{
    public static class CubeMapCodec
    {
        public const Int32 Version = 1;
        public const Int32 HeaderSize = 72;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Byte[] Encode(Data.CubeMap cubeMap)
        {
            // The capacity of HeaderSize plus the raw data size is only an initial size; ToArray
            // copies just the bytes that were written.
            using (var stream = new MemoryStream(HeaderSize + cubeMap.RawDataSizeInBytes()))
            {
                var encoder = new PixelMatrixCodec(stream);
                for (var i = 0; i < Data.CubeMap.NumOfFaces; i++)
                {
                    encoder.Encode(cubeMap.Face(i));
                }

                return stream.ToArray();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Data.CubeMap Decode(Stream stream)
        {
            var map = new Data.CubeMap();
            var decoder = new PixelMatrixCodec(stream);
            for (var i = 0; i < Data.CubeMap.NumOfFaces; i++)
            {
                decoder.Decode(map.Face(i));
            }

            return map;
        }
    }
}
