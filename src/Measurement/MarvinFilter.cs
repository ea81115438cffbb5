using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// This encapsulates the native Marvin Filter DLL.
    /// </summary>
    internal partial class MarvinFilter
    {
        /// <summary>
        /// The numeric values are passed to the native library as plain integers, so 0 and 1 must
        /// keep matching what the library expects for each family. Reordering or renumbering the
        /// members would silently select the other family's settings.
        /// </summary>
        internal enum ScannerFamily
        {
            P20Family = 0,
            P40Family = 1
        }

        #region DLL Imports

        /// <summary>
        /// The family is passed as the enum type here, while the other imports take an int. Both
        /// are marshalled as the same 32-bit integer because the enum's underlying type is int.
        /// </summary>
        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "AmbiguityFilter")]
        private static extern void AmbiguityFilterInternal(
            IntPtr data,
            ScannerFamily scannerType,
            int cMaxRange);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "ClearSky")]
        private static extern void ClearSkyInternal(
            IntPtr data,
            int cNumMaxPixelCloud,
            double cNumSigmaSkyClear);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MapNoise")]
        private static extern void MapNoiseInternal(
            IntPtr data,
            int scannerFamily);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "OutlierDetection")]
        private static extern void OutlierDetectionInternal(
            IntPtr data, double filterThreshold,
            int scannerFamily);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "BilateralFilter")]
        private static extern void BilateralFilterInternal(
            IntPtr data,
            double angularResolution,
            int scannerFamily);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "EstimateNumberMixedPixel")]
        private static extern void EstimateNumberMixedPixelInternal(
            IntPtr data, double angularResolution,
            int scannerFamily);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "Dilate")]
        private static extern void DilateInternal(
            IntPtr data,
            int dilateRadius,
            int directionType);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "Variance")]
        private static extern void VarianceInternal(
            IntPtr data,
            int VarianceRadius);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "SphericalToCartesianHDS")]
        private static extern void SphericalToCartesianHdsInternal(
            IntPtr data);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "CalculateNormalsMesh")]
        private static extern void CalculateNormalsMeshInternal(
            IntPtr data);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "CalculateAngles")]
        private static extern void CalculateAnglesInternal(
            IntPtr data);

        /// <summary>
        /// Each managed bool parameter is marshalled by default as a 4-byte Win32 BOOL rather than
        /// a single byte. The native signature has to use an int-sized boolean, or later arguments
        /// land in the wrong place. The same applies to every import below that takes bool.
        /// </summary>
        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MixedPixelAlgoQ2")]
        private static extern void MixedPixelAlgoQ2Internal(
            IntPtr data,
            double threshLambda,
            double paramN,
            bool filterOutWfdMixedPixels,
            bool filterOutSaturatedPixels);

        /// <summary>
        /// The marker pointer is passed as IntPtr.Zero by the wrapper. The flag order here is
        /// compensateDueToDilate then sfomFreeTolerance, which is the reverse of the P20 and P25
        /// imports, so arguments must be matched by position against each signature separately.
        /// </summary>
        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "SmoothingAdaptive")]
        private static extern void SmoothingAdaptiveInternal
            (IntPtr data,
            IntPtr markerData, // unused
            bool xAll,
            bool xAllInd,
            bool compensateDueToDilate,
            bool sfomFreeTolerance,
            float angleDifferenceThreshold,
            byte minAperature,
            double angleSpacing,
            int scannerFamily);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "CalculateFirstDerivatives")]
        private static extern void CalculateFirstDerivativesInternal(
            IntPtr data);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "CalculateFA")]
        private static extern void CalculateFAInternal(
            IntPtr data);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "FASmoothing")]
        private static extern void FASmoothingInternal(
            IntPtr data);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "BumpFilter")]
        private extern static void BumpFilterInternal(
            IntPtr data, int scannerFamily);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "GaussianFilter")]
        private static extern void GaussianFilterInternal(
            IntPtr data,
            double angularResolution,
            int scannerFamily);

        /// <summary>
        /// The return value is a native char pointer read as an ANSI string. The two release
        /// numbers are written back through the by-reference integers.
        /// </summary>
        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MarvinFilterGetVersion")]
        private static extern IntPtr GetVersionInternal(
            ref int releaseMajor, ref int releaseMinor);

        /// <summary>
        /// Unlike SmoothingAdaptive, the angle threshold is an int and there is no angle spacing
        /// parameter. sfomFreeTolerance comes before compensateDueToDilate in this signature.
        /// </summary>
        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "P20Smoothing")]
        private static extern void P20SmoothingInternal(
            IntPtr data,
            IntPtr markerData, // unused
            bool xAll,
            bool xAllInd,
            bool sfomFreeTolerance,
            bool compensateDueToDilate,
            int angleDifferenceThreshold,
            byte minAperature,
            int scannerFamily);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "P25Smoothing")]
        private static extern void P25SmoothingInternal(
            IntPtr data,
            IntPtr markerData, // unused
            bool xAll,
            bool xAllInd,
            bool sfomFreeTolerance,
            bool compensateDueToDilate,
            int angleDifferenceThreshold,
            byte minAperature,
            int scannerFamily);

        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "GaussianFilterSpotSize")]
        private static extern void GaussianFilterSpotSizeInternal(
            IntPtr data,
            double angularResolution,
            double param,
            double paramSigmaFactor,
            int scannerFamily);

        /// <summary>
        /// Both lines are passed as separate native pointers within one call, so the pair helper
        /// must keep both buffers valid for the whole call.
        /// </summary>
        [DllImport("MarvinFilter.dll", CharSet = CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "DoubleScanMerger")]
        private static extern void DoubleScanMergerInternal(
            IntPtr firstData,
            IntPtr secondData,
            ScannerFamily scannerFamily,
            bool enableProfileChecker,
            float profileThreshold,
            float azimuthThreshold);

        #endregion

        #region Documented/Undocumented Filters

        /// <summary>
        /// This Map Noise filter - This filter identifies and labels the DTMs as Noise when the depth variation in the DTMs in a given scan line is above a threshold (0.1m). 
        /// It looks into the depth variation of the next 5 DTMs, if all the values are above the threshold, the start location is marked as Noise. 
        /// This noisy DTM and any subsequent data points which are at a noisy depth are marked as Noise. Any data point which is then found to be at a normal depth is marked as Noise. 
        /// It outputs an array of noise mask. The array is of float type with FLT_MAX representing noise and 0.0f otherwise.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void MapNoise(AmbiguityLine line, ScannerType scanningScannerType)
        {
            // The family is computed once, before the native call, and passed as an int to the
            // single-line noise mapper. The same pattern appears in the other MapNoise overloads
            // for each line type.
            var scannerFamily = ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);
            Do<AmbiguityLine>(line, (a) => MapNoiseInternal(a, (int)scannerFamily));
        }

        /// <summary>
        /// This Ambiguity filter marks DTMs as Noise when its depth is significantly different from the depths of DTMs lying around it. 
        /// The algorithm works best for non-aliased data and for DTMs which belong to edges (sharp edges) but are at slightly incorrect depth. 
        /// An edge detection mechanism is also incorporated to improve the filter performance.
        /// It outputs an array of noise mask. The array is of float type with FLT_MAX representing noise and 0.0f otherwise.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void AmbiguityFilter(AmbiguityLine[] lines, uint lineNumberToBeFiltered, uint numAz, ScannerType scanningScannerType, int maxRange)
        {
            // The scanner family is resolved inside the delegate, so the feature table lookup runs
            // each time the native filter is invoked, not once per call to this method.
            Do(lines, lineNumberToBeFiltered, numAz, (a) => AmbiguityFilterInternal(a, ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType), maxRange));
        }

        /// <summary>
        /// This Clear Sky filter tries to retain sections of DTMs that are not part of the sky as noise. 
        /// It outputs an array of noise mask. The array is of float type with FLT_MAX representing noise and 0.0f otherwise.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ClearSky(AmbiguityLine[] lines, uint lineNumberToBeFiltered, uint numAz)
        {
            // The sigma factor is fixed at 1.0 and is not exposed to callers. Any change applies
            // to every clear sky run.
            const double numSigmaSkyClear = 1.0;

            const int cNumMaxPixelCloud = 1;
            // The second argument is computed with integer division: with cNumMaxPixelCloud = 1
            // the window is (2·1+1)·(2·1+1) = 9 pixels, and 9 / 2 gives 4, not 4.5. If the radius
            // changes, for example to 2, the value becomes 25 / 2 = 12.
            Do(lines, lineNumberToBeFiltered, numAz, (a) => ClearSkyInternal(a, (2 * cNumMaxPixelCloud + 1) * (2 * cNumMaxPixelCloud + 1) / 2, numSigmaSkyClear));

        }
        
        /// <summary>
        /// Both P40Family and P20Family are chosen here from one flag: scanners whose feature table
        /// reports a fiber laser use the P40 settings and every other type uses the P20 settings.
        /// NoInlining keeps each wrapper as its own stack frame, so a failure in the native call
        /// shows which wrapper made it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static ScannerFamily ScanningScannerTypeToMarvinFilterScanningType(ScannerType scanningScannerType)
        {
            return (FeatureTableHelper.Get(scanningScannerType).HasFiberLaser ? ScannerFamily.P40Family:ScannerFamily.P20Family);
        }

        /// <summary>
        /// This Map Noise filter - This filter identifies and labels the DTMs as Noise when the depth variation in the DTMs in a given scan line is above a threshold (0.1m). 
        /// It looks into the depth variation of the next 5 DTMs, if all the values are above the threshold, the start location is marked as Noise. 
        /// This noisy DTM and any subsequent data points which are at a noisy depth are marked as Noise. 
        /// Any data point which is then found to be at a normal depth is marked as Noise. 
        /// It outputs an array of noise mask. The array is of float type with FLT_MAX representing noise and 0.0f otherwise.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void MapNoise(MixedPixelLine line, ScannerType scanningScannerType)
        {
            var scannerFamily = ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);
            Do(line, (a) => MapNoiseInternal(a, (int)scannerFamily));

        }

        /// <summary>
        /// This Outlier Detection filter identifies and marks isolated DTMs as Noise. This algorithm works along a scan line. 
        /// In each scan line, a filter mask (average filter) is applied to identify bigger depth differences. 
        /// These depth differences occurring over bigger areas are then labeled as Noise except the edges which used for the scan line processing.
        /// It outputs an array of noise mask. The array is of float type with FLT_MAX representing noise and 0.0f otherwise.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void OutlierDetection(MixedPixelLine[] lines, uint lineNumberToBeFiltered, uint numAz, ScannerType scanningScannerType)
        {
            // The outlier threshold is fixed at 5.0 for every scanner family. Only the family
            // argument varies by scanner.
            const double filterThreshold = 5.0;
            var scannerFamily = ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);
            Do(lines, lineNumberToBeFiltered, numAz, (a) => OutlierDetectionInternal(a, filterThreshold, (int)scannerFamily));
        }

        /// <summary>
        /// It includes two bilater filters which first estimate the planarity and homogeneity of the scan lines 
        /// which neighbor DTM and then estimate the mixed pixel or noise for the DTM. 
        /// It outputs an array of mixed pixel mask. The array is of float type with FLT_MAX representing mixed pixels and 0.0f otherwise
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void BilateralFilter(MixedPixelLine[] lines, uint lineNumberToBeFiltered, uint numAz, double angleSpacing, ScannerType scanningScannerType)
        {
            var scannerFamily = ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);
            Do(lines, lineNumberToBeFiltered, numAz, (a) => BilateralFilterInternal(a, angleSpacing, (int)scannerFamily));

        }

        /// <summary>
        /// A heuristic to identify and eliminate only mixed pixels from the AzimuthLines. 
        /// It also outputs the estimate the number of mixed pixels. 
        /// It does not eliminate the noise (e.g. rain), borders/edges. 
        /// It outputs an array of mixed pixel mask. The array is of float type with FLT_MAX representing mixed pixels and 0.0f otherwise
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void EstimateNumberMixedPixel(MixedPixelLine line, double angleSpacing, ScannerType scanningScannerType)
        {
            var scannerFamily = ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);
            Do(line, (a) => EstimateNumberMixedPixelInternal(a, angleSpacing, (int)scannerFamily));

        }

        /// <summary>
        /// Execute the Dilate
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Dilate(MixedPixelLine[] lines, uint lineNumberToBeFiltered, uint numAz)
        {
            // The radius of 1 and direction type 3 are fixed. Callers cannot choose another
            // neighbourhood through this wrapper.
            Do(lines, lineNumberToBeFiltered, numAz, (a) => DilateInternal(a, 1, 3));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Variance(MixedPixelLine[] lines, uint lineNumberToBeFiltered, uint numAz)
        {
            // The variance radius is fixed at 1.
            Do(lines, lineNumberToBeFiltered, numAz, (a) => VarianceInternal(a, 1));

        }

        /// <summary>
        /// This must be the last filter applied to any Azimuthline data structure. 
        /// The filters operate on the spherical coordinates and has to be converted to Cartesian coordinates before displaying on screen.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SphericalToCartesianHds(MixedPixelLine line)
        {
            // The conversion works on one line. Calling a spherical-coordinate filter on the line
            // afterwards would run it on already converted data.
            MarvinFilter.Do(line, (a) => MarvinFilter.SphericalToCartesianHdsInternal(a));
        }

        /// <summary>
        /// It calculates the normals for each point in the space. The normals are required for the FA algorithm.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void CalculateNormalsMesh(MixedPixelLine[] lines, uint lineNumberToBeFiltered, uint numAz)
        {
            // The normals are needed by CalculateAngles and MixedPixelAlgoQ2, so this call has to
            // come before those two for the same lines.
            MarvinFilter.Do(lines, lineNumberToBeFiltered, numAz, (a) => MarvinFilter.CalculateNormalsMeshInternal(a));
        }

        /// <summary>
        /// Calculates angles between normals and beam direction. 
        /// Required for the mixed pixel and noise filtering.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void CalculateAngles(MixedPixelLine[] lines, uint lineNumberToBeFiltered, uint numAz)
        {
            MarvinFilter.Do(lines, lineNumberToBeFiltered, numAz, (a) => MarvinFilter.CalculateAnglesInternal(a));
        }

        /// <summary>
        /// This Mixed Pixel Filter works by utilizing angle information between adjacent points using the normals.
        /// As it uses the normal information, we need to calculate the normals for the DTMs first. 
        /// The advantage of this filter is that it is able to detect mixed pixels which lies on the same object. 
        /// The filter is ideally used for detecting mixed pixels with a large angle of incidence
        /// (perpendicular mixed pixels w.r.t. the measurement beams). 
        /// This filter also marks mixed pixels if there are any Over-Saturation(Alrinor P40 / HDS8000 only)
        /// and Double Reflections(Output supports for Alrinor P40 / HDS8000)
        /// to guard scan lines from undesirable zig-zag transition. 
        /// Algo-Q2 outputs an array of Flagged Pixel and Mixed Pixel Masks. 
        /// Mixed Pixels are flagged as 4.0f and Over-Saturation and Double Reflections as 4.1f
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void MixedPixelAlgoQ2(MixedPixelLine[] lines, uint lineNumberToBeFiltered, uint numAz, bool filterOutWfdMixedPixels, bool filterOutSaturatedPixels, double threshFValue)
        {
            // paramN is fixed at 10. Only the F value threshold and the two flags come from the
            // caller.
            const double paramN = 10;

            Do(lines, lineNumberToBeFiltered, numAz, (a) => MixedPixelAlgoQ2Internal(a, threshFValue, paramN, filterOutWfdMixedPixels, filterOutSaturatedPixels));

        }


        /// <summary>
        /// This filter takes into account the noise-levels of the different vertical angles, and smoothes azilines less depending on the quality of the hds dtm.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SmoothingAdaptive(MixedPixelLine[] lines, uint lineNumberToBeFiltered, uint numAz, double angleSpacing, Tuple<bool, bool, bool, float, ScannerType> config)
        {
            // The config tuple is read by position: Item1 is xAll, Item2 is xAllInd, Item3 is
            // compensateDueToDilate, Item4 is the float angle threshold and Item5 is the scanner
            // type. This position order differs from P20Smoothing, where Item3 means
            // sfomFreeTolerance.
            bool xAll = config.Item1;
            bool xAllInd = config.Item2;
            bool compensateDueToDilate = config.Item3;
            float angleDifferenceThreshold = config.Item4;

            ScannerType scanningScannerType = config.Item5;
            var scannerFamily = ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);

            // sfomFreeTolerance is always passed as false and the minimum aperture as 0, so
            // neither can be set through this wrapper.
            Do(lines, lineNumberToBeFiltered, numAz, (a) => SmoothingAdaptiveInternal(a,
                IntPtr.Zero, // not used
                xAll,
                xAllInd,
                compensateDueToDilate,
                false,
                angleDifferenceThreshold,
                0, // Default value is 0
                angleSpacing,
                (int)scannerFamily
                ));

        }


        /// <summary>
        /// This overload marks noise on bump lines with the same native mapper used for the other
        /// line types. Only the line type that is wrapped differs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void MapNoise(BumpLine line, ScannerType scanningScannerType)
        {
            var scannerFamily = ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);
            Do(line, (a) => MapNoiseInternal(a, (int)scannerFamily));
        }

        /// <summary>
        /// It computes difference and triangle area of the surface. This filter finds very steep planes by using a threshold, 
        /// which might be the outcomes of an object edge. The filter deletes the point with the larger triangle area.
        /// It outputs an array of noise mask. The array is of float type with FLT_MAX representing noise and 0.0f otherwise.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void CalculateFirstDerivatives(BumpLine[] lines, uint lineNumberToBeFiltered, uint numAz)
        {
            Do(lines, lineNumberToBeFiltered, numAz, (a) => CalculateFirstDerivativesInternal(a));
        }

        /// <summary>
        /// This filter estimates the border between plane and edge segments using the dot product between surface normals of triangles. 
        /// The output array contributes to the noise lines detected by the Bump filter. 
        /// It outputs an array of noise mask. The array is of float type with FLT_MAX representing noise and 0.0f otherwise.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void CalculateFA(BumpLine[] lines, uint lineNumberToBeFiltered, uint numAz)
        {
            Do(lines, lineNumberToBeFiltered, numAz, (a) => CalculateFAInternal(a));
        }

        /// <summary>
        /// The filter deletes a point when the difference between the current flexibility angle and limit angle is below a limit. 
        /// It outputs an array of noise mask. The array is of float type with FLT_MAX representing noise and 0.0f otherwise.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void FASmoothing(BumpLine[] lines, uint lineNumberToBeFiltered, uint numAz)
        {
            Do(lines, lineNumberToBeFiltered, numAz, (a) => FASmoothingInternal(a));
        }


        /// <summary>
        /// It looks for planes in the x-z-direction. It needs the getNormals filter before it can work. 
        /// This filter finds very steep planes, which might indicate an object edge. 
        /// This part is already processed in the flexibility angle filter and merges results. 
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void BumpFilter(BumpLine[] lines, uint lineNumberToBeFiltered, uint numAz, ScannerType scanningScannerType)
        {
            // As in AmbiguityFilter, the family lookup runs inside the delegate on every
            // invocation.
            Do(lines, lineNumberToBeFiltered, numAz, (a) => BumpFilterInternal(a, (int)ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType)));
        }

        /// <summary>
        /// This filter convolute a given data array (line) which is one azimuth. 
        /// A gaussian kernel is first computed considering the angle spacing between neighboring beams and the hard-coded sigma value. 
        /// This kernel is then convolved with the given data. 
        /// Usually the averaging happens with four neighboring pixels on either side. 
        /// Half of the kernel extracted from Gaussian function above its rms is used as weighting.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void GaussianFilter(MixedPixelLine[] lines, uint lineNumberToBeFiltered, uint numAz, double angleSpacing, ScannerType scanningScannerType)
        {
            var scannerFamily = ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);
            Do(lines, lineNumberToBeFiltered, numAz, (a) => GaussianFilterInternal(a, angleSpacing, (int)scannerFamily));

        }

        #endregion

        #region Undocumented Filters


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Tuple<string, int, int> GetFilterVersion()
        {
            try
            {
                // Both numbers start at -1. If the native call leaves them untouched, the caller
                // receives -1 rather than 0.
                int releaseMajor = -1, releaseMinor = -1;
                // The returned pointer is only read and never freed here, so the string's memory
                // stays owned by the native library.
                IntPtr str = GetVersionInternal(ref releaseMajor, ref releaseMinor);

                // Marshal the returned unmanaged char* (IntPtr) to a .Net string
                string filterversion = Marshal.PtrToStringAnsi(str);

                // If the library returns a null pointer, PtrToStringAnsi yields null, and the
                // tuple then carries a null string next to the release numbers.
                return new Tuple<string, int, int>(filterversion, releaseMajor, releaseMinor);
            }
            catch (DllNotFoundException)
            {
                // A missing DLL surfaces the first time any import from it is called. Here it is
                // rethrown as the same exception type with a fixed message, so callers can still
                // catch DllNotFoundException specifically.
                throw new DllNotFoundException("Could not find Marvin filter dll");
            }
            catch (Exception)
            {
                // Any other failure, such as a missing entry point or a marshalling error, is
                // reported as a plain Exception with a fixed message.
                throw new Exception("Could not get Marvin filter version");
            }
        }

        /// <summary>
        /// Adaptive smoothing function for p20 family scanners.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void P20Smoothing(SmoothingLine[] lines, uint lineNumberToBeFiltered, uint numAz, Tuple<bool, bool, bool, int, ScannerType> config)
        {
            // The config tuple is read by position: Item3 is sfomFreeTolerance and Item4 is an
            // integer angle threshold. compensateDueToDilate is always false and the minimum
            // aperture is always 0.
            bool xAll = config.Item1;
            bool xAllInd = config.Item2;
            bool sfomFreeTolerance = config.Item3;
            int angleDifferenceThreshold = config.Item4;

            ScannerType scanningScannerType = config.Item5;
            var scannerFamily = ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);

            Do(lines, lineNumberToBeFiltered, numAz, (a) => P20SmoothingInternal(a,
                IntPtr.Zero, // unused
                xAll,
                xAllInd,
                sfomFreeTolerance,
                false, // unused
                angleDifferenceThreshold,
                0,
                (int)scannerFamily));

        }

        /// <summary>
        /// Adaptive smoothing function for p20 family scanners.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void P25Smoothing(SmoothingLine[] lines, uint lineNumberToBeFiltered, uint numAz, Tuple<bool, bool, bool, int, ScannerType> config)
        {
            // The tuple is read exactly as in P20Smoothing, and the same fixed false and 0 values
            // are passed, so the two wrappers differ only in the native entry point they call.
            bool xAll = config.Item1;
            bool xAllInd = config.Item2;
            bool sfomFreeTolerance = config.Item3;
            int angleDifferenceThreshold = config.Item4;

            ScannerType scanningScannerType = config.Item5;
            var scannerFamily = ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);

            Do(lines, lineNumberToBeFiltered, numAz, (a) => P25SmoothingInternal(a,
                IntPtr.Zero,
                xAll,
                xAllInd,
                sfomFreeTolerance,
                false,
                angleDifferenceThreshold,
                0,
                (int)scannerFamily));
        }

        /// <summary>
        /// The same algorithm as the GaussianFiltering. 
        /// The only difference is that weigthing of the neighboring measurements is individual per measurement, 
        /// signal strength depended, based on a spot size and mixed pixel paramN parameters.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void GaussianFilterSpotSize(MixedPixelLine[] lines, uint lineNumberToBeFiltered, uint numAz, double angleSpacing, double param, double paramSigmaFactor, ScannerType scanningScannerType)
        {
            var scannerFamily = ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);
            // The spot size parameter and sigma factor are passed straight through without checks.
            // Their valid ranges are defined only by the native library.
            Do(lines, lineNumberToBeFiltered, numAz, (a) => GaussianFilterSpotSizeInternal(a, angleSpacing, param, paramSigmaFactor, (int)scannerFamily));

        }

        #endregion

        #region Double Scan Filters

        /// <summary>
        /// This overload is for lines that feed the double scan merge. It uses the same
        /// family-dependent native mapper as the other overloads.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void MapNoise(DoubleScanMergerLine line, ScannerType scanningScannerType)
        {
            var scannerFamily = ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);
            Do(line, (a) => MapNoiseInternal(a, (int)scannerFamily));
        }

        /// <summary>
        /// Two line segments are tested if they match together using two different metrics:
        /// - Profile check: Whether the "intelligent snake" of the profile line can pass through the line segments of the first and the second scan in an identical way. If so, this offers the possibility that those lines match together.
        /// - Azimuth angle check: Primary scan and secondary scan consist of two angle vectors, one for azimuth angles and one for vertical angles. It will be probed whether the neighboring azimuth angles from the second scan exactly match the neighboring azimuth angles of the first scan. This test can only be passed if the angle vectors from the second scan nows the angle 0, which means that a previous search for the begining of the scan was successfull.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DoubleScanFilter(DoubleScanMergerLine firstLine, DoubleScanMergerLine secondLine, ScannerType scanningScannerType, float azThreshold)
        {
            // The threshold is fixed at 8 and is not exposed to callers.
            const float ProfileThreshold = 8;
            // The profile check flag is passed as false, so ProfileThreshold is handed over but
            // only the azimuth threshold comes from the caller. The family is again resolved
            // inside the delegate.
            DoDouble(firstLine, secondLine, (linePair) =>
                DoubleScanMergerInternal(linePair.Item1, linePair.Item2, ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType), false, ProfileThreshold, azThreshold));
        }

        #endregion
    }
}
