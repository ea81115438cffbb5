/*
 * Extension methods on RangeScan that choose and adjust scan parameters: resolution, quality type
 * and scan window. InitQualityCalculations, which FindCorrectParameters calls first, fills the
 * shared static qualityCalculations that DecreaseQuality, IncreaseAngularSpeed and
 * DecreaseQualityType read, so one of those two must run before the others. The resolution methods
 * always write the same value to both AzResolution and ElResolution. IncreaseAngularSpeed first
 * steps the quality type down while the quality index is above zero, and only then moves on to
 * changing the resolution.
 */
namespace Alrinor.Scanning.Measurement
{
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    using Alrinor.Scanning.Data;

    public static class RangeScanExtension
    {
        /// <summary>
        /// Receives Information events describing each parameter the code adapts.
        /// </summary>
        private static readonly TraceSource TraceSource = new TraceSource("RESPARAM");

        /// <summary>
        /// One arc minute (about 0.000291 rad), used as the smallest window width on each axis in
        /// IncreaseWindow.
        /// </summary>
        private static readonly Angle DefaultAngularLimit = Angle.FromDegreeMinSec(0.0, 1.0, 0.0);

        /// <summary>
        /// Shared by every RangeScan and stays null until InitQualityCalculations runs; the
        /// instance built for the first scanner type is kept for all later calls.
        /// </summary>
        private static IQualityCalulations qualityCalculations;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FindCorrectParameters(this RangeScan rangeScan, int requestedQualityIndex, ScannerType scannerType)
        {
            // Must come before DecreaseQuality and GetQualityType below, both of which dereference
            // qualityCalculations.
            InitQualityCalculations(rangeScan, scannerType);

            TraceSource.TraceEvent(TraceEventType.Information, 0, "GetParameters");

            // The index comes from the azimuth resolution alone, and both axes are then set from
            // it, so any earlier difference between AzResolution and ElResolution is discarded.
            var adjustedResolutionIndex = AtObjectQualityCalculations.AdjustResolutionIndex(rangeScan.AzResolution, rangeScan.Distance);

            rangeScan.ElResolution = AtObjectQualityCalculations.GetResolution(adjustedResolutionIndex);
            rangeScan.AzResolution = AtObjectQualityCalculations.GetResolution(adjustedResolutionIndex);

            // Converts the linear resolution at the scan distance into an angular step for the
            // quality lookups.
            AngularResolution angularResolution = new AngularResolution(
                Distance.FromMeters(AtObjectQualityCalculations.GetResolution(adjustedResolutionIndex)), Distance.FromMeters(rangeScan.Distance));

            RangeScanMode rangeScanMode = rangeScan.RangeScanMode;

            // yes, thats how we calculate the quality type we're going to use - sorry, bit non-intuitive
            var correctQuality = DecreaseQuality(
                requestedQualityIndex, angularResolution, rangeScanMode, true);

            // DecreaseQuality stops at the first index whose type is not NotDefined, so this
            // lookup gets a defined type. For example, with a requested index of 3 where indices 3
            // and 2 are NotDefined, the type of index 1 is stored.
            QualityType qualityType = qualityCalculations.GetQualityType(correctQuality, angularResolution, rangeScanMode);
            rangeScan.QualityType = qualityType;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitQualityCalculations(this RangeScan rangeScan, ScannerType scannerType)
        {
            if (qualityCalculations == null)
            {
                qualityCalculations = QualityCalulationsFactory.Create(scannerType);
            }
        }
        
        /// <summary>
        /// Tries the index, then steps it down by one until the quality lookup returns a defined
        /// type; when tryTrace is set, one trace event is written for each step taken.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int DecreaseQuality(int targetQualityIndex, AngularResolution angularResolution, RangeScanMode rangeScanMode, bool tryTrace = true)
        {
            var correcttedQualityIndex = targetQualityIndex;

            while (qualityCalculations.GetQualityType(correcttedQualityIndex, angularResolution, rangeScanMode) == QualityType.NotDefined)
            {
                if (tryTrace)
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "System declined resolution parameter: quality will be adapted");
                }

                correcttedQualityIndex--;
            }

            return correcttedQualityIndex;
        }

        /// <summary>
        /// At index 0 or below there is no lower quality type to fall back to, so the resolution is
        /// changed through IncreaseResolution instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void IncreaseAngularSpeed(this RangeScan rangeScan, bool trace = true)
        {
            var currentQuality = qualityCalculations.GetQualityIndex(rangeScan);
            if (currentQuality > 0)
            {
                DecreaseQualityType(rangeScan, trace);
                return;
            }

            IncreaseResolution(rangeScan, trace);
        }

        /// <summary>
        /// Only AzResolution is used as input; the result replaces both axes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetMaxValidResolution(this RangeScan rangeScan, int numberOfPoints)
        {
            var resolution = AtObjectQualityCalculations.GetMaximalValidResolution(rangeScan.AzResolution, numberOfPoints);

            // take resolution for Az and El
            rangeScan.AzResolution = resolution;
            rangeScan.ElResolution = resolution;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void IncreaseResolution(this RangeScan rangeScan, bool trace = true)
        {
            // Uses ElResolution as the reference, while DecreaseResolution uses AzResolution.
            var optimalResolution = AtObjectQualityCalculations.GetPrevValidResolution(
                rangeScan.ElResolution,
                rangeScan.Distance);

            // If the next step is within 0.00001 of the current value, there is no further step;
            // the method throws before it changes the scan.
            if (System.Math.Abs(optimalResolution - rangeScan.ElResolution) < 0.00001)
            {
                throw new System.Exception("The minimal Resolution has been reached!!");
            }

            // take resolution for Az and El
            rangeScan.AzResolution = optimalResolution;
            rangeScan.ElResolution = optimalResolution;

            if (trace)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    string.Format("SensorBoard declined resolution parameter: El speed to low -> new value: {0:F4}m@{1}m", rangeScan.AzResolution, rangeScan.Distance));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DecreaseResolution(this RangeScan rangeScan, bool trace = true)
        {
            // Mirrors IncreaseResolution in the other direction, and also throws without changing
            // the scan when no step is left.
            var optimalResolution = AtObjectQualityCalculations.GetNextValidResolution(
                rangeScan.AzResolution,
                rangeScan.Distance);

            if (System.Math.Abs(optimalResolution - rangeScan.AzResolution) < 0.00001)
            {
                throw new System.Exception("The Maximal Resolution has been reached!!");
            }

            // take resolution for Az and El
            rangeScan.AzResolution = optimalResolution;
            rangeScan.ElResolution = optimalResolution;

            if (trace)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    string.Format("SensorBoard declined resolution parameter: El speed to low -> new value: {0:F4}m@{1}m", rangeScan.AzResolution, rangeScan.Distance));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DecreaseQualityType(RangeScan rangeScan, bool trace = true)
        {
            // A null QualityType is left null, but the trace below is still written.
            if (rangeScan.QualityType != null)
            {
                rangeScan.QualityType = AtObjectQualityCalculations.GetNextLowerQualityType(
                    qualityCalculations,
                    rangeScan.AzResolution,
                    rangeScan.Distance,
                    rangeScan.QualityType.Value,
                    rangeScan.RangeScanMode);
            }

            if (trace)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    string.Format("SensorBoard declined WFD parameter: QualityType =>  new value: {0}", rangeScan.QualityType));
            }
        }

        /// <summary>
        /// Edits a local copy of the window and writes it back through the setter at the end, so
        /// the change takes effect on the scan.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void IncreaseWindow(this RangeScan rangeScan)
        {
            HxWindow window = rangeScan.Window;
            // A window with fewer than two samples on an axis is widened to three angular steps
            // on that axis. For example, 0.01 m at 10 m gives a width of about 0.003 rad.
            if (rangeScan.NumAz < 2)
            {
                window.DeltaAz = new AngularResolution(Distance.FromMeters(rangeScan.AzResolution), Distance.FromMeters(rangeScan.Distance)).AngleStep.Radian * 3;
            }

            if (rangeScan.NumEl < 2)
            {
                window.DeltaEl = new AngularResolution(Distance.FromMeters(rangeScan.ElResolution), Distance.FromMeters(rangeScan.Distance)).AngleStep.Radian * 3;
            }

            // Applied after widening, so a window narrower than one arc minute is raised to that
            // limit. For example, 0.001 m at 100 m gives 0.00001 rad times 3 = 0.00003 rad, which
            // is raised to about 0.000291 rad.
            if (window.DeltaAz < DefaultAngularLimit.Radian)
            {
                window.DeltaAz = DefaultAngularLimit.Radian;
            }

            if (window.DeltaEl < DefaultAngularLimit.Radian)
            {
                window.DeltaEl = DefaultAngularLimit.Radian;
            }

            rangeScan.Window = window;
        }
    }
}
