/*
 * Holds the serializable state shared by every kind of scan result. This includes grid sizes, scan
 * mode, sensor window, hardware facts and the scan slices keyed by an int. Setters are internal,
 * so only this assembly fills a result in, while data contract serialization writes each
 * DataMember. The derived azimuth properties split Window.DeltaAz into a front span, capped at π
 * plus a 1° overlap, and a back span beyond π. They then share NumAz and NumOfBackScanLines out
 * between overlapping and non-overlapping lines. These properties read Window on every call, so
 * Window must be set before any of them is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Alrinor.Scanning.Data;
using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// The KnownType attributes let the data contract serializer write and read the three derived
    /// result types through a ScanResult reference.
    /// </summary>
    [DataContract]
    [KnownType(typeof(RangeScanResult))]
    [KnownType(typeof(TargetScanResult))]
    [KnownType(typeof(CaATargetScanResult))]
    public abstract class ScanResult : Result
    {
        /// <summary>
        /// The slices are kept sorted by their int key, so ScanSlices yields them in ascending key
        /// order; the list stays null until something assigns it.
        /// </summary>
        [DataMember] internal SortedList<int, RangeScanSlice> _ScanSlices;
        /// <summary>
        /// This is one degree in radians, added to the front and back spans once the window reaches
        /// half a turn.
        /// </summary>
        static readonly double overlapAngle = AngleHelper.Deg2Rad(1.0);

        /// <summary>
        /// Only NumReturns gets a non-default value here; every other field keeps its default until
        /// set internally or by deserialization.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ScanResult(Guid resultId, Guid executionContext, Guid projectId, Guid setupId, Guid activityId, DateTime begin)
            : base(resultId, executionContext, projectId, setupId, activityId, begin, "")
        {
            //intialize the numReturns to 1.
            NumReturns = 1;
        }

        /// <summary>
        /// NumAz is the total line count that the front and back line properties split; front lines
        /// are NumAz minus NumOfBackScanLines.
        /// </summary>
        private int numAz;
        [DataMember]
        public int NumAz
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return numAz;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                numAz = value;
            }
        }

        private int numEl;
        [DataMember]
        public int NumEl
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return numEl;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                numEl = value;
            }
        }

        private int numReturns;
        [DataMember]
        public int NumReturns
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return numReturns;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                numReturns = value;
            }
        }

        private ScanMode scanMode;
        [DataMember]
        public ScanMode ScanMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return scanMode;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                scanMode = value;
            }
        }

        private bool compensatorState;
        [DataMember]
        public bool CompensatorState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return compensatorState;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                compensatorState = value;
            }
        }

        private int numOfBackScanLines;
        [DataMember]
        public int NumOfBackScanLines
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return numOfBackScanLines;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                numOfBackScanLines = value;
            }
        }

        private int numScannedLines;
        [DataMember]
        public int NumScannedLines
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return numScannedLines;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                numScannedLines = value;
            }
        }

        private int numInvalidTiltLines;
        [DataMember]
        public int NumInvalidTiltLines
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return numInvalidTiltLines;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                numInvalidTiltLines = value;
            }
        }

        private SensorWindow window;
        [DataMember]
        public SensorWindow Window
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return window;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                window = value;
            }
        }

        /// <summary>
        /// Each get copies the sorted values into a new array, so callers that read it several
        /// times, as BinaryType does, build several arrays; it returns null rather than an empty
        /// array when no list exists.
        /// </summary>
        public RangeScanSlice[] ScanSlices
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (_ScanSlices != null)
                    return _ScanSlices.Values.ToArray();
                return null;
            }
        }

        /// <summary>
        /// This overwrites the inherited EnvironmentalCorrection with LsaCorrection, whatever value
        /// it held before.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetEnvironmentalCorrection()
        {
            this.EnvironmentalCorrection = Alrinor.Scanning.Data.EnvironmentalCorrection.LsaCorrection;
        }

        private QualityType quality;
        [DataMember]
        public QualityType Quality
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return quality;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                quality = value;
            }
        }

        private Version hardwareRevision;
        [DataMember]
        public Version HardwareRevision
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return hardwareRevision;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                hardwareRevision = value;
            }
        }

        private bool upsideDown;
        [DataMember]
        public bool UpsideDown
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return upsideDown;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                upsideDown = value;
            }
        }

        private Dictionary<LwpoType, Lwpo> lwpos;
        [DataMember]
        public Dictionary<LwpoType, Lwpo> Lwpos
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return lwpos;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                lwpos = value;
            }
        }
        /// <summary>
        /// The type is taken from the slice with the lowest key, and Unknown is returned when there
        /// is no slice list or it is empty.
        /// </summary>
        public BinaryType BinaryType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (ScanSlices == null || ScanSlices.Length == 0)
                    return BinaryType.Unknown;// This is a bad sample file.

                return ScanSlices[0].BlobSliceData.BinaryType;
            }
        }

        /// <summary>
        /// With DeltaAz = 1.5π this returns π + 1°, and with DeltaAz = 0.5π it returns 0.5π
        /// unchanged.
        /// </summary>
        public double DeltaAzFront
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (Window.DeltaAz >= Math.PI)
                    return Math.PI + overlapAngle;

                return Window.DeltaAz;
            }
        }

        /// <summary>
        /// Below π this equals DeltaAzFront, and from π upward it is exactly π.
        /// </summary>
        public double DeltaAzFrontNonOverlapping
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Math.Min(DeltaAzFront, Math.PI);
            }
        }
        /// <summary>
        /// This is the 1° overlap when DeltaAz is at least π and 0 otherwise; the Max guards
        /// against a negative result.
        /// </summary>
        public double DeltaAzFrontOverlapping
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Math.Max((DeltaAzFront - DeltaAzFrontNonOverlapping), 0);
            }
        }
        /// <summary>
        /// For example, NumAz = 1000 with 400 back lines gives 600 front lines.
        /// </summary>
        public double NumOfFrontScanLines
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return NumAz - NumOfBackScanLines;
            }
        }
        /// <summary>
        /// Six lines are always counted as overlapping, and the rest get a share equal to the
        /// overlap fraction of the front span. For example, 600 front lines with a span of 181° and
        /// 1° overlap give 594 × 1/181 + 6 ≈ 9.28. The early 0 also keeps the formula away from
        /// windows below π.
        /// </summary>
        public double NumOfOverlappingFrontLines
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (Window.DeltaAz < Math.PI)
                    return 0;

                return ((NumOfFrontScanLines - 6) * (DeltaAzFrontOverlapping / DeltaAzFront) + 6);

            }
        }
        /// <summary>
        /// This is the front line count left after the overlapping share, e.g. 600 − 9.28 = 590.72.
        /// </summary>
        public double NumOfNonOverlappingFrontLines
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return NumOfFrontScanLines - NumOfOverlappingFrontLines;
            }
        }

        /// <summary>
        /// With DeltaAz = 1.5π this is 0.5π + 1°; exactly π gives 1°, so NumOfOverlappingBackLines
        /// never divides by zero here.
        /// </summary>
        public double DeltaAzBack
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (Window.DeltaAz >= Math.PI)
                    return Window.DeltaAz - Math.PI + overlapAngle;

                return 0;
            }
        }

        /// <summary>
        /// DeltaAzBack exceeds π only when DeltaAz is above 2π − 1°; otherwise this equals
        /// DeltaAzBack.
        /// </summary>
        public double DeltaAzBackNonOverlapping
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Math.Min(DeltaAzBack, Math.PI);
            }
        }

        /// <summary>
        /// This is non-zero only past that point. For example, DeltaAz = 2π gives a back span of π
        /// + 1° and 1° of overlap.
        /// </summary>
        public double DeltaAzBackOverlapping
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Math.Max((DeltaAzBack - DeltaAzBackNonOverlapping), 0);
            }
        }

        /// <summary>
        /// The formula matches the front one. When the back overlap is 0, as with DeltaAz = 1.5π,
        /// the result is exactly 6 lines. With DeltaAz = 2π, 400 back lines and a 181° span, it is
        /// 394 × 1/181 + 6 ≈ 8.18.
        /// </summary>
        public double NumOfOverlappingBackLines
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (Window.DeltaAz < Math.PI)
                    return 0;

                return (((NumOfBackScanLines - 6) * (DeltaAzBackOverlapping / DeltaAzBack)) + 6);
            }
        }

        /// <summary>
        /// This is the back line count left after the overlapping share, e.g. 400 − 6 = 394 when
        /// the back overlap is zero.
        /// </summary>
        public double NumOfNonOverlappingBackLines
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return NumOfBackScanLines - NumOfOverlappingBackLines;
            }
        }
    }
}
