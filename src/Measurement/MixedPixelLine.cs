/*
 * Holds one scan line as it moves through a mixed-pixel filtering pipeline. Import takes a
 * decompressed line, copies or derives per-elevation working arrays and resets their flags. The
 * filter stages then work on those arrays through pinned handles, and Export writes one combined
 * flag per point into a copy of the input. An instance lock guards the state, the pin count and
 * the dependency count, so worker threads can share lines. Empty blocks until every pin is
 * released, and Transit lets a worker claim a pipeline step with a single compare-and-set.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Threading;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// One line passing through the filtering pipeline.
    /// </summary>
    [DebuggerDisplay("Idx={LineSpatialIndex} Sta={State} #El={NumberOfElevations} #Dep={_numLinesDependingOnThis}")]
    class MixedPixelLine
    {
        /// <summary>
        /// Source of the Azimuth, Elevation, Range, Intensity and MixedPixelFilterResult arrays; it
        /// is null before the first Import and after Empty, so those properties throw until Import
        /// runs again.
        /// </summary>
        protected P20DecompressedLine _decompressedLine;
        /// <summary>
        /// Handles kept between the first PinMembers and the matching last UnPinMembers, so the
        /// arrays keep a fixed address while the filter stages hold them.
        /// </summary>
        public GCHandle AzimuthPinner;
        public GCHandle ElevationPinner;
        public GCHandle RangePinner;
        public GCHandle IntensityPinner;
        public GCHandle NoisePinner;
        public GCHandle RangeTmpPinner;
        public GCHandle NbmpPinner;
        public GCHandle XPinner;
        public GCHandle YPinner;
        public GCHandle ZPinner;
        public GCHandle VariancePinner;
        public GCHandle NxPinner;
        public GCHandle NyPinner;
        public GCHandle NzPinner;
        public GCHandle AnglePinner;
        public GCHandle StatusPinner;

        // Order must be ensured according to data dependency graph: Everything left and above of this line 
        //must be pinned before 'Status' can be.
        int _isMemPinnedCounter;
        /// <summary>
        /// Set by Import to the number of lines within the span on either side, this line included,
        /// and lowered once per processed dependent line; NoDependency reads it.
        /// </summary>
        uint _numLinesDependingOnThis;
        States _state;

        /// <summary>
        /// How many lines this line reaches (at the most) attached to left and right side of its line.
        /// Note: the depth of the dependency on preceding lines is two times this value.
        /// </summary>
        public const uint DependencySpan = 276;

        /// <summary>
        /// Constructor.
        /// </summary>
        public MixedPixelLine()
        {
            // NumberOfElevations starts at 0, so the first Import with a nonzero elevation count
            // allocates the working arrays.
            this.State = States.Empty;
            this.NumberOfElevations = 0;
        }

        /// <summary>
        /// For testing.
        /// </summary>
        public virtual uint DependencySpanProp
        {
            // Import reads the span through this virtual property rather than the constant, so an
            // override changes the dependency count.
            get { return DependencySpan; }
        }

        /// <summary>
        /// Imports each of the lines into its slot of a filter window and maps its noise.
        /// </summary>
        protected static void ImportAndMapNoise(MixedPixelLine[] window, System.Collections.Generic.IList<IDecompressedLine> lines, ScannerType scannerType)
        {
            for (int i = 0; i < window.Length; ++i)
            {
                window[i].Import((IP20DecompressedLine)lines[i], int.MaxValue, scannerType);
                // Noise mapping runs right after each import and uses the Noise array that Import
                // just filled.
                MarvinFilter.MapNoise(window[i], scannerType);
            }
        }

        #region Methods that must always be called in a specific order: Import-Export

        /// <summary>
        /// Fills the object from a decompressed line.
        /// </summary>
        /// <param name="decompressedLine">The input in the P20 parser's format.</param>
        /// <param name="maxLineNumber"></param>
        public virtual void Import(IP20DecompressedLine decompressedLine, uint maxLineNumber, ScannerType scanningScannerType)
        {
            // The cast throws InvalidCastException unless the argument is a P20DecompressedLine.
            _decompressedLine = (P20DecompressedLine)decompressedLine;
            var prevNumberOfElevations = this.NumberOfElevations;
            this.NumberOfElevations = (uint)_decompressedLine.NumElevations;

            // Arrays are reallocated only when the elevation count changes, so a reused line keeps
            // its old arrays and old values; the loop below clears them.
            if (this.NumberOfElevations != prevNumberOfElevations)
            {
                Noise = new float[NumberOfElevations];
                RangeTmp = new float[NumberOfElevations];
                Nbmp = new short[NumberOfElevations];
                X = new float[NumberOfElevations];
                Y = new float[NumberOfElevations];
                Z = new float[NumberOfElevations];
                Variance = new float[NumberOfElevations];
                Nx = new float[NumberOfElevations];
                Ny = new float[NumberOfElevations];
                Nz = new float[NumberOfElevations];
                Angle = new float[NumberOfElevations];
                Status = new MixedPixelPointStatus[NumberOfElevations];
            }

            this.LineSpatialIndex = (uint)_decompressedLine.LineSpatialIndex;

            // Example: index 10, span 276 and maxLineNumber 1000 give a minimum of max(-266, 0) =
            // 0 and a maximum of min(286, 1000) = 286, so 287 lines depend on this one.
            var minLineInDependence = Math.Max((int)this.LineSpatialIndex - (int)this.DependencySpanProp, 0);
            var maxLineInDependence = Math.Min((int)this.LineSpatialIndex + (int)this.DependencySpanProp, (int)maxLineNumber);
            _numLinesDependingOnThis = (uint)(maxLineInDependence - minLineInDependence + 1);

            MarvinFilter.ScannerFamily marvinScanningScannerType = MarvinFilter.ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);

            for (int i = 0; i < NumberOfElevations; ++i)
            {
                Noise[i] = _decompressedLine.SNRDomain[i];

                // Keeps a working copy of the range, so later steps can change RangeTmp while
                // Range keeps the input values.
                RangeTmp[i] = Range[i];

                // clear values in case a line were reused
                Nbmp[i] = 0;
                X[i] = Y[i] = Z[i] = 0f;
                Variance[i] = 0f;
                Nx[i] = Ny[i] = Nz[i] = 0f;
                Angle[i] = 0f;
                // The source of the Wfd flag depends on the scanner family. For any family other
                // than P20 or P40 the loop throws after the earlier points and fields have already
                // been overwritten.
                if( marvinScanningScannerType==MarvinFilter.ScannerFamily.P20Family )
                {
                    Status[i].Wfd = _decompressedLine.ArtifactSNR[i];
                    Status[i].Ambiguity = true;     // set Ambiguity per default for P20
                }
                else if( marvinScanningScannerType==MarvinFilter.ScannerFamily.P40Family )
                {
                    Status[i].Wfd = _decompressedLine.ArtifactDistanceOrMixedPixel[i];
                    Status[i].Ambiguity = _decompressedLine.Ambiguity[i];
                }
                else
                {
                    throw new ArgumentException( string.Format( "Unknown scanner type: {0}.",marvinScanningScannerType ) );
                }
                // The remaining flags are set the same way for both families, so stale filter
                // results from a reused line never reach Export.
                Status[i].Saturated = _decompressedLine.ADCOverflow[i];
                Status[i].SnrDomain = (uint)_decompressedLine.SNRDomain[i];
                Status[i].Evil = false;
                Status[i].MixedPixel = false;
                Status[i].Outlier = 0;
            }
        }


        /// <summary>
        /// Exports filtering results into Raw data.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual IP20DecompressedLine Export()
        {
            // The lock is the one PinMembers and Empty use, so an export cannot overlap an Empty
            // that clears _decompressedLine.
            lock (this)
            {
                // The decompressed line is copied by its copy constructor; only the outputs of this
                // filter are written into the copy.
                var ret = new P20DecompressedLine(_decompressedLine);

                // Derive mixed pixel filter output
                for (int i = 0; i < NumberOfElevations; ++i)
                {
                    // A point is reported as filtered if it was marked as a mixed pixel or got any
                    // nonzero outlier value.
                    ret.MixedPixelFilterResult[i] = Status[i].MixedPixel || (Status[i].Outlier != 0);
                }

                return ret;
            }
        }
        #endregion


        #region Lifecylce
        /// <summary>
        /// Waits until every pin is released before dropping the input, so no pinned handle
        /// outlives the arrays it refers to.
        /// </summary>
        public virtual void Empty()
        {
            lock (this)
            {
                while (_isMemPinnedCounter != 0)
                {
                    // Monitor.Wait releases the lock while waiting; PulseAll in PinMembers and
                    // UnPinMembers wakes this loop to check the counter again.
                    Monitor.Wait(this);
                }
                _decompressedLine = null;
                this.State = States.Empty;
            }
        }
        /// <summary>
        /// Pinning is reference counted. Only the first call allocates handles, and each call must
        /// be matched by one UnPinMembers call. Azimuth, Elevation, Range and Intensity come from
        /// the imported line, so Import must run before this.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void PinMembers()
        {
            lock (this)
            {
                if (++_isMemPinnedCounter == 1)
                {
                    AzimuthPinner = GCHandle.Alloc(this.Azimuth, GCHandleType.Pinned);
                    ElevationPinner = GCHandle.Alloc(this.Elevation, GCHandleType.Pinned);
                    RangePinner = GCHandle.Alloc(this.Range, GCHandleType.Pinned);
                    IntensityPinner = GCHandle.Alloc(this.Intensity, GCHandleType.Pinned);
                    NoisePinner = GCHandle.Alloc(this.Noise, GCHandleType.Pinned);
                    RangeTmpPinner = GCHandle.Alloc(this.RangeTmp, GCHandleType.Pinned);
                    NbmpPinner = GCHandle.Alloc(this.Nbmp, GCHandleType.Pinned);
                    XPinner = GCHandle.Alloc(this.X, GCHandleType.Pinned);
                    YPinner = GCHandle.Alloc(this.Y, GCHandleType.Pinned);
                    ZPinner = GCHandle.Alloc(this.Z, GCHandleType.Pinned);
                    VariancePinner = GCHandle.Alloc(this.Variance, GCHandleType.Pinned);
                    NxPinner = GCHandle.Alloc(this.Nx, GCHandleType.Pinned);
                    NyPinner = GCHandle.Alloc(this.Ny, GCHandleType.Pinned);
                    NzPinner = GCHandle.Alloc(this.Nz, GCHandleType.Pinned);
                    AnglePinner = GCHandle.Alloc(this.Angle, GCHandleType.Pinned);
                    StatusPinner = GCHandle.Alloc(this.Status, GCHandleType.Pinned);
                }
                // Wakes any thread blocked in Empty, so it can check the counter again.
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// The last matching call frees every handle; the arrays can then move, so no handle
        /// address may be used after that call.
        /// </summary>
        public virtual void UnPinMembers()
        {
            lock (this)
            {
                if (--_isMemPinnedCounter == 0)
                {
                    AzimuthPinner.Free();
                    ElevationPinner.Free();
                    RangePinner.Free();
                    IntensityPinner.Free();
                    NoisePinner.Free();
                    RangeTmpPinner.Free();
                    NbmpPinner.Free();
                    XPinner.Free();
                    YPinner.Free();
                    ZPinner.Free();
                    VariancePinner.Free();
                    NxPinner.Free();
                    NyPinner.Free();
                    NzPinner.Free();
                    AnglePinner.Free();
                    StatusPinner.Free();
                }
                Monitor.PulseAll(this);
            }
        }
        #endregion


        #region Dependency tracking
        /// <summary>
        /// Dependent lines call this for every line they are processing.
        /// </summary>
        public virtual void DecreaseDependencyCounter()
        {
            // Each dependent line should call this once; Import sets the count of lines that will
            // call it.
            lock (this)
            {
                --_numLinesDependingOnThis;
            }
        }

        /// <summary>
        /// Once all lines referring to this one are processed this is 'true'. Then this line's memory can be unpinned.
        /// </summary>
        public virtual bool NoDependency
        {
            // Reads the counter under the same lock that guards its decrement, so a reader sees
            // either the value before a decrement or the value after it.
            get
            {
                lock (this)
                {
                    return 0 == _numLinesDependingOnThis;
                }
            }
        }
        #endregion

        #region Members
        // These properties are virtual so that unit tests can work with un-pinned C# memory.
        // They are simple array dereferences instead of calls into native code to access the native line memory.
        public virtual float[] Azimuth
        {
            // Each of these properties returns the imported line's own array, not a copy, so
            // filter writes go straight into the input line.
            get { return _decompressedLine.Az; }
        }

        public virtual float[] Elevation
        {
            get { return _decompressedLine.El; }
        }

        public virtual float[] Range
        {
            get { return _decompressedLine.Range; }
        }

        public virtual float[] Intensity
        {
            get { return _decompressedLine.Intensity; }
        }

        public virtual bool[] MixedPixelFilterResult
        {
            get { return _decompressedLine.MixedPixelFilterResult; }
        }

        /// <summary>
        /// Properties of new members that do not exist in the decompressed line input class.
        /// </summary>
        public virtual float[] Noise { get; private set; }
        /// <summary>
        /// The arrays below are owned by this object and are reallocated by Import only when the
        /// elevation count changes.
        /// </summary>
        public virtual float[] RangeTmp { get; private set; }
        public virtual short[] Nbmp { get; private set; }
        public virtual float[] X { get; private set; }
        public virtual float[] Y { get; private set; }
        public virtual float[] Z { get; private set; }
        public virtual float[] Variance { get; private set; }
        public virtual float[] Nx { get; private set; }
        public virtual float[] Ny { get; private set; }
        public virtual float[] Nz { get; private set; }

        public virtual float[] Angle { get; private set; }
        public virtual MixedPixelPointStatus[] Status { get; private set; }
        #endregion

        #region Time-Diversity parsing-method members
        /// <summary>
        /// Set by Import and used as the length of every working array and as the loop bound in
        /// Import and Export.
        /// </summary>
        public virtual uint NumberOfElevations
        {
            get;
            private set;
        }
        #endregion


        #region State machine
        /// <summary>
        /// Spatial index of the imported line, copied by Import and used as the centre of the
        /// dependency range.
        /// </summary>
        public uint LineSpatialIndex
        {
            get;
            private set;
        }

        public States State
        {
            // Reads and writes use the instance lock, so they are ordered with Transit.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get { lock (this) { return _state; } }
            set { lock (this) _state = value; }
        }

        /// <summary>
        /// Compare-and-set under the lock. It returns true only for the caller that finds the
        /// expected state, so one worker at a time can take the step from 'from' to 'to'.
        /// </summary>
        public bool Transit(States from, States to)
        {
            lock (this)
            {
                if (_state == from) { _state = to; return true; }
                else return false;
            }
        }

        /// <summary>
        /// Most pipeline steps come as a pair of in-progress and done states numbered in order;
        /// members with no explicit value continue the count from 26.
        /// </summary>
        public enum States
        {
            Empty = 0,

            ImportingUnfilteredLine = 1,
            UnfilteredLineImported = 2,

            MappingNoise = 3,
            NoiseMappingDone = 4,

            DetectingOutliers = 5,
            OutliersDetected = 6,

            BilateralFiltering = 7,
            BilateralFilteringDone = 8,

            EstimatingNumberMixedPixel = 9,
            NumberMixedPixelEstimated = 10,

            Dilating = 11,
            DilationDone = 12,

            CalculatingVariance = 13,
            VarianceCalculated = 14,

            ConvertingToCartesian = 15,
            CartesianConversionDone = 16,

            CalculatingNormals = 17,
            NormalsCalculated = 18,

            CalculatingAngles = 19,
            AnglesCalculated = 20,

            FilteringMixedPixels = 21,
            MixedPixelFiltered = 22,

            DependencyCountersDecreased = 23,

            Exporting = 24,
            Exported = 25,

            // Named by FilterIterators' state helpers.
            FirstPointTransfer,
            CurrentLineTransfer,
            LeftIsBorder,
            RightIsBorder,
            PointIsComparable,
            PrevLineTransfer,
            MixedPixelDetected
        }
        #endregion
    }
}
