/*
 * Contracts for decoded scan lines: IDecompressedLine holds per-point azimuth, elevation, range
 * and intensity arrays with line metadata, and IP20DecompressedLine adds tilt, temperature,
 * timestamps and per-point flag arrays. ILineDecompressor reads a line from a stream and decodes
 * it whole or by point; IImageBlobSliceDecoder yields a bitmap, raw bytes or a JPEG stream. Each
 * is IDisposable, so holders must dispose it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Alrinor.Scanning.Measurement
{
    public interface IDecompressedLine : IDisposable
    {
        float[] Az { get; set; }
        float[] El { get; set; }
        float[] Range { get; set; }
        float[] Intensity { get; set; }
        int NumPointInLine { get; }
        int NumElevations { get; set; }
        int NumReturns { get; set; }
        int LineSpatialIndex { get; set; }
        int LineIndex { get; }
        Face LineFace { get; }
        IDecompressedLine ShallowCopy();
    }

    public interface IP20DecompressedLine : IDecompressedLine, IDisposable
    {
        int LineTimeIndex { get; }
        bool TiltValid { get; }
        float InclLenOri0 { get; }
        float InclCroOri0 { get; }
        float Temperature { get; }
        ulong FirstPointTimeStamp { get; }
        ulong LastPointTimeStamp { get; }
        P20PPSTimeStamp PpsOutTimeStamp { get; }
        List<P20PPSTimeStamp> PpsInTimeStamps { get; }
        bool[] ADCOverflow { get; }
        bool[] CorrelationBoundariesReached { get; }
        bool[] ArtifactDistanceOrMixedPixel { get; }
        bool[] ArtifactSNR { get; }
        int[] SNRDomain { get; }
        bool[] Ambiguity { get; }
        bool[] MixedPixelFilterResult { get; }
    }

    internal interface ILineDecompressor : IDisposable
    {
        bool DecodePoint(int resultPointIndex);
        /// <summary>
        /// The default true is compiled into each call site, so callers that omit it pass true.
        /// </summary>
        void DecodeLine(bool calculateStatistics = true);
        void ReadLine(Stream lineStream);
    }

    public interface IImageBlobSliceDecoder : IBlobSliceDecoder, IDisposable
    {
        BitmapImage Decode();
        byte[] Decode(int width, int height);
        Stream GetJPEGStream();
    }
}
