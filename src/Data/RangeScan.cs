/*
 * Describes one range scan activity and its serializable result. RangeScan fixes its window,
 * distance, resolutions, modes, range limits and an optional environmental correction at
 * construction. Afterwards the Set methods change the face, the filters, the scan modes, double
 * scan and cube map. NumAz and NumEl turn distance, resolution and window span into line counts
 * through GetLineCount, and GetResolution reverses that sum. RangeScanResult reports its grid size
 * as text and names its type "Scan".
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using Alrinor.Scanning.Data;
using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning.Data
{
    [DataContract]
    public class RangeScan : Activity
    {
        #region Properties

        #region Data members

        /// <summary>
        /// Outside the class, only Distance, AzResolution, ElResolution and QualityType can be
        /// assigned directly. Window can be set by derived types or within the assembly. The other
        /// fields change only through the constructors and the Set methods.
        /// </summary>
        private HxWindow mWindow;
        private double mDistance;
        private double mAzResolution;
        private double mElResolution;
        private FieldOfViewType mFieldOfViewType;
        private ResolutionType mResolutionType;
        private RangeScanMode mRangeScanMode;
        private Alrinor.Scanning.Measurement.LaserType mLaserType;
        private Face mScanFace;
        /// <summary>
        /// These four stay null until SetScanModeParameters gives them values; no constructor sets
        /// them.
        /// </summary>
        private SkipMode? mSkipMode;
        private ScanMode? mScanMode;
        private QualityType? mQualityType;
        private double? mElSpeed;
        private bool mApplyRangeLimiterFilter;
        private double mMinRange;
        private double mMaxRange;
        private bool mApplyTraceFilter;
        private string mName;
        private EnvironmentalCorrection mEnvironmentalCorrection;
        private bool mDoubleScan;
        private bool mCubeMap;

        #endregion

        #region Public getters

        [DataMember] public HxWindow Window { get { return mWindow; } protected internal set { mWindow = value; } }
        [DataMember] public double Distance { get { return mDistance; } set { mDistance = value; } }
        [DataMember] public double AzResolution { get { return mAzResolution; } set { mAzResolution = value; } }
        [DataMember] public double ElResolution { get { return mElResolution; } set { mElResolution = value; } }
        [DataMember] public FieldOfViewType FieldOfViewType { get { return mFieldOfViewType; } private set { mFieldOfViewType = value; } }
        [DataMember] public ResolutionType ResolutionType { get { return mResolutionType; } private set { mResolutionType = value; } }
        [DataMember] public RangeScanMode RangeScanMode { get { return mRangeScanMode; } private set { mRangeScanMode = value; } }
        [DataMember] public Alrinor.Scanning.Measurement.LaserType LaserType { get { return mLaserType; } private set { mLaserType = value; } }
        [DataMember] public Face ScanFace { get { return mScanFace; } private set { mScanFace = value; } }
        [DataMember] public SkipMode? SkipMode { get { return mSkipMode; } private set { mSkipMode = value; } }
        [DataMember] public ScanMode? ScanMode { get { return mScanMode; } private set { mScanMode = value; } }
        [DataMember] public QualityType? QualityType { get { return mQualityType; } set { mQualityType = value; } }
        [DataMember] public double? ElSpeed { get { return mElSpeed; } private set { mElSpeed = value; } }
        [DataMember] public bool ApplyRangeLimiterFilter { get { return mApplyRangeLimiterFilter; } private set { mApplyRangeLimiterFilter = value; } }
        [DataMember] public double MinRange { get { return mMinRange; } private set { mMinRange = value; } }
        [DataMember] public double MaxRange { get { return mMaxRange; } private set { mMaxRange = value; } }
        [DataMember] public bool ApplyTraceFilter { get { return mApplyTraceFilter; } private set { mApplyTraceFilter = value; } }
        [DataMember] public string Name { get { return mName; } private set { mName = value; } }
        [DataMember] public EnvironmentalCorrection EnvironmentalCorrection { get { return mEnvironmentalCorrection; } private set { mEnvironmentalCorrection = value; } }
        [DataMember] public bool DoubleScan { get { return mDoubleScan; } private set { mDoubleScan = value; } }
        [DataMember] public bool CubeMap { get { return mCubeMap; } private set { mCubeMap = value; } }

        #endregion

        /// <summary>
        /// Returns 0 when no window is set. It has no DataMember, so it is computed again from the
        /// current values on every read.
        /// </summary>
        public int NumAz
        {
            get
            {
                if (Window != null)
                    return GetLineCount(Distance, AzResolution, Window.DeltaAz);
                return 0;
            }
        }

        /// <summary>
        /// Works like NumAz, but uses ElResolution and the window's elevation span.
        /// </summary>
        public int NumEl
        {
            get
            {
                if (Window != null)
                    return GetLineCount(Distance, ElResolution, Window.DeltaEl);
                return 0;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Chains to the internal constructor with a new Guid, LSA correction, the range limiter
        /// off and range limits of 0 to AbsoluteMaxRange.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RangeScan(HxWindow window, FieldOfViewType fieldOfViewType, ResolutionType resolutionType, RangeScanMode rangeScanMode, Double distance, Double azResolution, Double elResolution, String name = null)
            : this(
            System.Guid.NewGuid(),
            window,
            fieldOfViewType,
            resolutionType,
            rangeScanMode,
            distance,
            azResolution,
            elResolution,
            EnvironmentalCorrection.LsaCorrection,
            false,
            0.0,
            RangeFilter.AbsoluteMaxRange,
            name
            )
        {
        }

        /// <summary>
        /// Uses the same defaults as the constructor above, but takes the environmental correction
        /// from the caller, and it may be null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RangeScan(HxWindow window, FieldOfViewType fieldOfViewType, ResolutionType resolutionType, RangeScanMode rangeScanMode, Double distance, Double azResolution, Double elResolution, EnvironmentalCorrection environmentalCorrection, String name = null)
            : this(
            System.Guid.NewGuid(),
            window,
            fieldOfViewType,
            resolutionType,
            rangeScanMode,
            distance,
            azResolution,
            elResolution,
            environmentalCorrection,
            false,
            0.0,
            RangeFilter.AbsoluteMaxRange,
            name
            )
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal RangeScan(Guid id, HxWindow window, FieldOfViewType fieldOfViewType, ResolutionType resolutionType, RangeScanMode rangeScanMode, Double distance, Double azResolution, Double elResolution, EnvironmentalCorrection environmentalCorrection, bool applyRangeFilter, double minimumRange, double maximumRange, String name)
            : base(id)
        {
            Window = window;

            ScanFace = Face.I;

            Distance = distance;
            AzResolution = azResolution;
            ElResolution = elResolution;
            FieldOfViewType = fieldOfViewType;
            ResolutionType = resolutionType;
            RangeScanMode = rangeScanMode;
            ApplyRangeLimiterFilter = applyRangeFilter;
            // A NaN minimum becomes 0 and a NaN maximum becomes AbsoluteMaxRange.
            MinRange = Double.IsNaN(minimumRange) ? 0 : minimumRange;
            MaxRange = Double.IsNaN(maximumRange) ? RangeFilter.AbsoluteMaxRange : maximumRange;
            ApplyTraceFilter = false;
            Name = name;
            // A correction is kept, as its own CloneT copy, only when it is non-null and
            // IsSignificant. Otherwise null is stored, so readers must allow
            // EnvironmentalCorrection to be null.
            EnvironmentalCorrection = environmentalCorrection != null && environmentalCorrection.IsSignificant ? environmentalCorrection.CloneT() : null;
            DoubleScan = false;
            CubeMap = false;


        }

        #endregion

        #region Overridables

        /// <summary>
        /// Double dispatch: hands this instance to the visitor so that its RangeScan overload runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Accept(IActivityVisitor visitor)
        {
            visitor.Visit(this);
        }

        #endregion

        #region Transient changes

        /// <summary>
        /// Face.Undefined throws ArgumentException and leaves the current face as it was. Any other
        /// value is stored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetScanFace(Face scanFace)
        {
            if (scanFace == Face.Undefined)
                throw new ArgumentException("scanFace shall be either Face I or II");
            ScanFace = scanFace;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetTraceFilter(bool applyFilter)
        {
            ApplyTraceFilter = applyFilter;
        }

        /// <summary>
        /// Sets the flag and both limits together. Unlike the constructor, it stores NaN limits as
        /// given.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetRangeLimiterFilter(bool applyFilter, double minRange = 0, double maxRange = RangeFilter.AbsoluteMaxRange)
        {
            ApplyRangeLimiterFilter = applyFilter;
            MinRange = minRange;
            MaxRange = maxRange;
        }

        /// <summary>
        /// All four values are overwritten at once, so passing null clears a value set earlier.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetScanModeParameters(ScanMode? scanMode, QualityType? qualityType, SkipMode? skipMode, double? elSpeed)
        {
            ScanMode = scanMode;
            QualityType = qualityType;
            SkipMode = skipMode;
            ElSpeed = elSpeed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetDoubleScan(bool doubleScan)
        {
            DoubleScan = doubleScan;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCubeMap(bool cubeMap)
        {
            CubeMap = cubeMap;
        }

        #endregion


        #region Utilities

        /// <summary>
        /// Gives the number of lines needed to cover a span. Distance times the span is divided by
        /// the spacing, one is added for the first line, and Math.Round rounds to the nearest
        /// integer, with halves going to even. For example, 10 m, 0.5 rad and 0.01 m give 500 + 1 =
        /// 501. The absolute value makes negative inputs count the same as positive ones.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetLineCount(
          double distance,
          double resolutionMeter,
          double deltaRad)
        {
            var value = 1 + (Math.Abs(distance * deltaRad / resolutionMeter));
            var result = Math.Round(value, 0);

            return (int)result;
        }

        /// <summary>
        /// Reverses GetLineCount: 10 m, 0.5 rad and 501 lines give 5 / 500 = 0.01 m. A lineCount of
        /// 1 divides by zero in double arithmetic, which gives infinity or NaN and throws no
        /// exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetResolution(double distance, double deltaRad, int lineCount)
        {
            return Math.Abs(distance * deltaRad / (lineCount - 1));
        }

        #endregion


        /// <summary>
        /// A new RangeFilter is built from the current limits and flag on each read, so a change
        /// made by SetRangeLimiterFilter shows on the next read.
        /// </summary>
        public RangeFilter MinMaxFilter { get { return new RangeFilter(MinRange, MaxRange, ApplyRangeLimiterFilter); } }
    }
}
namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// The KnownType attributes let DataContractSerializer read the two derived result types
    /// wherever a RangeScanResult is expected.
    /// </summary>
    [DataContract]
    [KnownType(typeof(TargetScanResult))]
    [KnownType(typeof(CaATargetScanResult))]
    public class RangeScanResult : ScanResult
    {
        #region Properties

        #region Overridables

        /// <summary>
        /// Both counts come from the base type. For example, 501 and 300 give "501 x 300".
        /// </summary>
        public String NoOfPoints
        {
            get
            {
                return String.Format("{0} x {1}", this.NumScannedLines, NumEl);
            }
        }

        public override String Type { get { return "Scan"; } }

        #region Storage

        [DataMember]
        public bool DoubleScan { get; internal set; }

        #endregion

        #endregion

        #endregion

        #region Contructors

        /// <summary>
        /// The constructor is internal, so results are only created within this assembly. Every id
        /// and the begin time go straight to the base constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal RangeScanResult(Guid resultId, Guid executionContext, Guid projectId, Guid setupId, Guid activityId, DateTime begin)
            : base(resultId, executionContext, projectId, setupId, activityId, begin)
        { }

        #endregion
    }
}
