using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Decoder of P20 line-format version 1: every point is stored with absolute values.
    /// Byte layout, little-endian, after the uint32 version word (1) that P20DecompressedLine reads:
    /// <code>
    /// header  int32  numElevations
    ///         int32  numReturns
    ///         int32  lineTimeIndex
    ///         int32  lineSpatialIndex
    ///         uint8  face (1 = Face.I, 2 = Face.II)
    ///         uint8  flags: bit 0 = API bit
    ///         float  inclLenOri0, float inclCroOri0 (tilt), float temperature
    ///         uint64 firstPointTimeStamp, uint64 lastPointTimeStamp
    ///         uint8  hasPpsOut; if 1: uint64 ppsOut time stamp, uint32 ppsOut id
    ///         uint16 numPpsIn; numPpsIn x (uint64 time stamp, uint32 id)
    /// body    numElevations*numReturns points, return by return (index = return*numElevations + elevation),
    ///         17 bytes each: float az, float el, float range, float intensity (raw 0..1; negative = no return),
    ///         uint8 flags: bit 0 ADC overflow, 1 correlation boundaries reached, 2 artifact distance or
    ///         mixed pixel, 3 artifact SNR, 4 ambiguity, bits 5-7 SNR domain.
    /// </code>
    /// </summary>
    [Obfuscation(Feature = "controlflow", Exclude = true)]
    [P20LineDecoderVersion(1)]
    internal class P20LineDecoderV1 : P20LineDecoderBase
    {
        public const int PointSize = 17;

        public P20LineDecoderV1()
        {
        }

        public override unsafe IntPtr DecodeLineHeader(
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
            out List<P20PPSTimeStamp> ppsInTimeStamp)
        {
            byte* p = (byte*)compressedBufferPos.ToPointer();
            numOfElevations = *(int*)p; p += 4;
            numOfReturns = *(int*)p; p += 4;
            lineTimeIndex = *(int*)p; p += 4;
            lineSpatialIndex = *(int*)p; p += 4;
            lineFace = (Face)(*p); p += 1;
            this.ApiBit = 0 != (*p & 1); p += 1;
            inclLenOri0 = *(float*)p; p += 4;
            inclCroOri0 = *(float*)p; p += 4;
            temperature = *(float*)p; p += 4;
            firstPointTimeStamp = *(ulong*)p; p += 8;
            lastPointTimeStamp = *(ulong*)p; p += 8;
            ppsOutTimeStamp = null;
            if (0 != *p++)
            {
                ppsOutTimeStamp = new P20PPSTimeStamp(*(ulong*)p, *(uint*)(p + 8));
                p += 12;
            }
            int numPpsIn = *(ushort*)p; p += 2;
            ppsInTimeStamp = new List<P20PPSTimeStamp>(numPpsIn);
            for (int i = 0; i < numPpsIn; i++, p += 12)
            {
                ppsInTimeStamp.Add(new P20PPSTimeStamp(*(ulong*)p, *(uint*)(p + 8)));
            }
            return new IntPtr(p);
        }

        public override unsafe IntPtr DecodeLineBody(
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
            bool calculateStatistics)
        {
            if (compressedBufferPos.ToInt64() + (long)numPointInLine * PointSize > compressedBufferEnd.ToInt64())
            {
                throw new InvalidDataException("could not read a full line");
            }
            byte* p = (byte*)compressedBufferPos.ToPointer();
            for (int i = 0; i < numPointInLine; i++, p += PointSize)
            {
                azArray[i] = *(float*)p;
                elArray[i] = *(float*)(p + 4);
                rangeArray[i] = *(float*)(p + 8);
                intensities[i] = AdjustIntensityInPostprocessing(*(float*)(p + 12));
                byte flags = p[16];
                adcOverflow[i] = 0 != (flags & 0x01);
                correlationBoundariesReached[i] = 0 != (flags & 0x02);
                artifactDistanceOrMixedPixel[i] = 0 != (flags & 0x04);
                artifactSnr[i] = 0 != (flags & 0x08);
                ambiguity[i] = 0 != (flags & 0x10);
                snrDomain[i] = flags >> 5;
            }
            if (calculateStatistics)
            {
                Statistics.NumberOfAbsolutePoints += numPointInLine;
            }
            return new IntPtr(p);
        }
    }
}
