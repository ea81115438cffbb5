using System.IO;
using System;
using Alrinor.Scanning.Measurement.Data;
using Alrinor.Scanning.Measurement.Decoders;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Binary encoder and decoder for archiving  CubeMaps. 
    /// </summary>
    public static class CubeMapArchiver
    {
        /// <summary>
        /// Encodes a cube map to an archive.
        /// </summary>
        /// <param name="cubeMap">The cube map.</param>
        public static Stream Encode(CubeMap cubeMap)
        {
            // The archive stream is returned unclosed and positioned at its end; the caller seeks
            // before reading and disposes it.
            MemoryStream archiveStream = new MemoryStream();
            ArchiveWriter archiveWriter = new ArchiveWriter(archiveStream);

            // Writes all six faces, each as an entry named by its FaceId, which Decode parses back
            // into the face index.
            for (int i = 0; i < CubeMap.NumOfFaces; i++)
            {
                using (MemoryStream faceStream = new MemoryStream())
                {
                    PixelMatrixCodec codec = new PixelMatrixCodec(faceStream);
                    codec.Encode(cubeMap.Face(i));
                    // Rewinds so the writer copies the encoded face from its start.
                    faceStream.Seek(0, SeekOrigin.Begin);
                    archiveWriter.Write(((FaceId) i).ToString(), faceStream);
                }
            }
            return archiveStream;
        }

        /// <summary>
        /// Decodes the specified archive to a cube map.
        /// </summary>
        /// <param name="archiveStream">The archive to be decoded.</param>
        /// <exception cref="System.ArgumentException">Unexpected stream in archive</exception>
        public static CubeMap Decode(Stream archiveStream)
        {
            var cubeMap = new CubeMap();
            // Rewinds because Encode returns its stream positioned at the end.
            archiveStream.Seek(0, SeekOrigin.Begin);
            
            ArchiveReader reader = new ArchiveReader(archiveStream);
            while (reader.MoveNext())
            {
                // Entry names must parse as FaceId names; any other name makes Enum.Parse throw
                // ArgumentException.
                FaceId faceId = (FaceId)Enum.Parse(typeof(FaceId), reader.CurrentStreamName());
                PixelMatrixCodec pixelMatrixCodec = new PixelMatrixCodec(reader.CurrentStream());
                // Faces absent from the archive stay as new CubeMap left them, and a repeated name
                // decodes into the same face again.
                pixelMatrixCodec.Decode(cubeMap.Face((int)faceId));
            }
            return cubeMap;
        }
    }
}
