/*
 * Provides the shared base for decoders of compressed scan lines, plus a plain record for their
 * statistics. Subclasses implement header and body decoding on raw buffer pointers. The base gives
 * each instance fresh statistics, an ApiBit that starts true, and a version read from a
 * P20LineDecoderVersion attribute on the concrete type. It also supplies a piecewise-linear
 * intensity remap, whose table and slopes are computed once by the static constructor so each
 * lookup costs one comparison loop and a multiply-add.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;

namespace Alrinor.Scanning.Measurement
{
    using System;

    /// <summary>
    /// A mutable set of counters, deviation totals and extremes that does no updating itself, so
    /// every value is exactly what a decoder assigned.
    /// </summary>
    [Obfuscation(Feature = "controlflow", Exclude = true)]
    public class P20LineDecoderStatistics
    {
        int numberOfRegridding;
        int numberOfStayOnGrid;
        int numberOfStepOnGrid;
        int numberOfSmallNoReturnPoints;
        int numberOfBigNoReturnPoints;
        int numberOfAbsolutePoints;
        int totalAzimuthDeviation;
        int totalElevationDeviation;
        int maxAzimuthDeviation;
        int minAzimuthDeviation;
        int maxElevationDeviation;
        int minElevationDeviation;

        public P20LineDecoderStatistics()
        {
            //Initialize all members
            this.NumberOfRegridding = 0;
            this.NumberOfStayOnGrid = 0;
            this.NumberOfStepOnGrid = 0;
            this.NumberOfSmallNoReturnPoints = 0;
            this.NumberOfBigNoReturnPoints = 0;
            this.NumberOfAbsolutePoints = 0;
            this.TotalAzimuthDeviation = 0;
            this.TotalElevationDeviation = 0;
            // Extremes start at the opposite ends of the int range. Until a deviation is stored,
            // the max reads int.MinValue and the min reads int.MaxValue, so any stored value lies
            // on the correct side of these starts.
            this.MaxAzimuthDeviation = int.MinValue;
            this.MinAzimuthDeviation = int.MaxValue;
            this.MaxElevationDeviation = int.MinValue;
            this.MinElevationDeviation = int.MaxValue;
        }

        public int NumberOfRegridding
        {
            set { this.numberOfRegridding = value; }
            get { return this.numberOfRegridding; }
        }
        public int NumberOfStayOnGrid
        {
            set { this.numberOfStayOnGrid = value; }
            get { return this.numberOfStayOnGrid; }
        }
        public int NumberOfStepOnGrid
        {
            set { this.numberOfStepOnGrid = value; }
            get { return this.numberOfStepOnGrid; }
        }
        public int NumberOfSmallNoReturnPoints
        {
            set { this.numberOfSmallNoReturnPoints = value; }
            get { return this.numberOfSmallNoReturnPoints; }
        }
        public int NumberOfBigNoReturnPoints
        {
            set { this.numberOfBigNoReturnPoints = value; }
            get { return this.numberOfBigNoReturnPoints; }
        }
        public int NumberOfAbsolutePoints
        {
            set { this.numberOfAbsolutePoints = value; }
            get { return this.numberOfAbsolutePoints; }
        }
        public int TotalAzimuthDeviation
        {
            set { this.totalAzimuthDeviation = value; }
            get { return this.totalAzimuthDeviation; }
        }
        public int TotalElevationDeviation
        {
            set { this.totalElevationDeviation = value; }
            get { return this.totalElevationDeviation; }
        }
        public int MaxAzimuthDeviation
        {
            set { this.maxAzimuthDeviation = value; }
            get { return this.maxAzimuthDeviation; }
        }
        public int MinAzimuthDeviation
        {
            set { this.minAzimuthDeviation = value; }
            get { return this.minAzimuthDeviation; }
        }
        public int MaxElevationDeviation
        {
            set { this.maxElevationDeviation = value; }
            get { return this.maxElevationDeviation; }
        }
        public int MinElevationDeviation
        {
            set { this.minElevationDeviation = value; }
            get { return this.minElevationDeviation; }
        }
    }

    [Obfuscation(Feature = "controlflow", Exclude = true)]
    abstract class P20LineDecoderBase : IP20LineDecoder
    {
        private uint version;
        /// <summary>
        /// Each row is a breakpoint: column 0 is the input, column 1 the output, and column 2 the
        /// slope to the next row. The slopes are filled in by the static constructor, and the table
        /// is shared by all instances and not written anywhere else in the class.
        /// </summary>
        private static float[,] sectionPoints;
        P20LineDecoderStatistics statistics;
        bool apiBit;

        public abstract IntPtr DecodeLineHeader(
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

        public abstract IntPtr DecodeLineBody(
            IntPtr compressedBufferPos,
            IntPtr compressedBufferEnd,
            Face lineFace,
            int numPointInLine,
            float[] azArray, //--[out] Azimuth Array of the Decompressed line
            float[] elArray, //--[out] Elevation Array of the Decompressed line
            float[] rangeArray, //--[out] Range Array of the Decompressed line
            float[] intensities, //--[out] Intensities Array of the Decompressed line
            Boolean[] adcOverflow,
            Boolean[] correlationBoundariesReached,
            Boolean[] artifactDistanceOrMixedPixel,
            Boolean[] artifactSnr,
            int[] snrDomain,
            Boolean[] ambiguity,
            bool calculateStatistics);

        public P20LineDecoderStatistics Statistics
        {
            get { return this.statistics; }
            protected set { this.statistics = value; }
        }

        public bool ApiBit
        {
            get
            {
                return this.apiBit;
            }
            protected set
            {
                this.apiBit = value;
            }
        }

        /// <summary>
        /// Every decoder begins with its own zeroed statistics, so counts from different instances
        /// never mix.
        /// </summary>
        protected P20LineDecoderBase()
        {
            this.ApiBit = true; //Default value for apiBit.
            this.Statistics = new P20LineDecoderStatistics();
        }

        // Decoder version.
        public uint Version
        {
            get
            {
                // Zero marks the version as not yet read, so a successful reflection lookup runs
                // at most once per instance. If the type carries no matching attribute, or more
                // than one, the result stays 0 and the lookup repeats on every call.
                if (0 != this.version)
                {
                    return this.version;
                }
                P20LineDecoderVersion[] attributes = (P20LineDecoderVersion[])this.GetType().GetCustomAttributes(typeof(P20LineDecoderVersion), true);
                if (1 == attributes.Length)
                {
                    this.version = attributes[0].Version;
                }
                else
                {
                    this.version = 0u;
                }
                return this.version;
            }
        }

        static P20LineDecoderBase()
        {
            P20LineDecoderBase.sectionPoints = new float[,]{ 
                {0, 0, 0},
                {0.003f, 0.7f, 0},       
                {0.02f, 0.9f, 0},
                {1, 1, 0}};

            // GetUpperBound(0) is 3 for the four rows, so the loop computes three segment slopes
            // and leaves the last row's slope at 0, which the lookup never reads. The x values
            // rise strictly, so no divisor is zero. For example, row 1 gets (0.9 - 0.7) / (0.02 -
            // 0.003) ≈ 11.76.
            int interval = P20LineDecoderBase.sectionPoints.GetUpperBound(0);
            for (int i = 0; i < interval; i++)
            {
                float slope = ((P20LineDecoderBase.sectionPoints[i + 1, 1] - P20LineDecoderBase.sectionPoints[i, 1]) /
                       (P20LineDecoderBase.sectionPoints[i + 1, 0] - P20LineDecoderBase.sectionPoints[i, 0]));
                P20LineDecoderBase.sectionPoints[i, 2] = slope;
            }
        }

        protected virtual float AdjustIntensityInPostprocessing(float intensity)
        {
            if (0 > intensity)
            {
                return intensity;
            }

            int numOfPoints = P20LineDecoderBase.sectionPoints.GetUpperBound(0);
            for (int i = 0; i < numOfPoints; i++)
            {

                // Picks the first segment whose upper x is at or above the intensity, then
                // interpolates from that segment's lower point. For example, 0.01 falls in segment
                // 1, giving 0.7 + (0.01 - 0.003) × 11.76 ≈ 0.782. An input of 0 maps to 0 and an
                // input of 1 maps to 0.9 + 0.98 × 0.102 ≈ 1.
                if (intensity <= P20LineDecoderBase.sectionPoints[i + 1, 0])
                {
                    return P20LineDecoderBase.sectionPoints[i, 1] +
                           ((intensity - P20LineDecoderBase.sectionPoints[i, 0]) *
                            (P20LineDecoderBase.sectionPoints[i, 2]));


                }
            }

            // Reached only when the intensity exceeds the last x of 1, or is NaN, because every
            // comparison with NaN is false. Both cases yield -1.
            return -1;
        }
    }
}
