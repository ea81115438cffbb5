using System;
using System.Collections.Generic;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Decoder of one P20 line-format version. P20LineDecoderVersion registers every class that
    /// implements it and carries [P20LineDecoderVersion(n)]; P20DecompressedLine picks one by the
    /// version word at the start of each line.
    /// </summary>
    internal interface IP20LineDecoder
    {
        uint Version { get; }

        bool ApiBit { get; }

        P20LineDecoderStatistics Statistics { get; }

        IntPtr DecodeLineHeader(
            IntPtr compressedBufferPos,
            out int? numOfElevations,
            out int? numOfReturns,
            out int? lineTimeIndex,
            out int lineSpatialIndex,
            out Face lineFace,
            out float inclLenOri0,
            out float inclCroOri0,
            out float temperature,
            out UInt64 firstPointTimeStamp,
            out UInt64 lastPointTimeStamp,
            out P20PPSTimeStamp ppsOutTimeStamp,
            out List<P20PPSTimeStamp> ppsInTimeStamp);

        IntPtr DecodeLineBody(
            IntPtr compressedBufferPos,
            IntPtr compressedBufferEnd,
            Face lineFace,
            int numPointInLine,
            float[] azArray,
            float[] elArray,
            float[] rangeArray,
            float[] intensities,
            Boolean[] adcOverflow,
            Boolean[] correlationBoundariesReached,
            Boolean[] artifactDistanceOrMixedPixel,
            Boolean[] artifactSnr,
            int[] snrDomain,
            Boolean[] ambiguity,
            bool calculateStatistics);
    }
}
