namespace Alrinor.Scanning.Measurement
{
    using System.Diagnostics;

    /// <summary>
    /// The double scan merger line.
    /// </summary>
    [DebuggerDisplay("Idx={LineSpatialIndex} Sta={State} #El={NumberOfElevations} #Dep={_numLinesDependingOnThis}")]
    internal class DoubleScanMergerLine : MixedPixelLine
    {
        #region Fields (2)

        /// <summary>
        /// The dependency span.
        /// </summary>
        public const uint DependencySpan = 0;
        /// <summary>
        /// Backing field for State; read and written only under the instance lock so the lifecycle
        /// value is seen consistently across threads.
        /// </summary>
        private States state;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="DoubleScanMergerLine" /> class.
        /// </summary>
        public DoubleScanMergerLine()
        {
            // Every line starts in Empty, the first state of the lifecycle, and Empty() returns it
            // there so the instance can be reused.
            this.State = States.Empty;
        }

        #endregion Constructors

        #region Properties (1)

        /// <summary>
        /// Gets the dependency span property.
        /// </summary>
        /// <returns>The dependency span</returns>
        public override uint DependencySpanProp
        {
            // Always 0 because this line depends on no neighbouring lines; the constant
            // DependencySpan carries the value.
            get
            {
                //No DependencySpan property needed since no smoothness is considered
                //in the above/below/horizontal directions.
                return DependencySpan;
            }
        }

        #endregion Properties

        #region Methods (4)

        /// <summary>
        /// Exports the decompressed raw line.
        /// </summary>
        /// <param name="scanningScannerType"></param>
        /// <returns>The exported decompressed raw line</returns>
        public IP20DecompressedLine Export(ScannerType scanningScannerType)
        {
            // Takes the same lock as State and Empty(), so an export never runs alongside a state
            // change or a reset of this line.
            lock (this)
            {
                // The scanner family decides which output array receives the Wfd flag, so it is
                // resolved once before the loop.
                MarvinFilter.ScannerFamily scannerFamily = MarvinFilter.ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);

                // Works on a new P20DecompressedLine built from the stored line, and the status
                // flags are written into that result.
                P20DecompressedLine decompressedLine = new P20DecompressedLine(_decompressedLine);

                // The loop runs over the Intensity length of the built line, so Status must hold
                // at least that many entries.
                int numElevations = decompressedLine.Intensity.Length;
                for( int ii = 0; ii < numElevations; ii++ )
                {
                    // Ambiguity, saturation and SNR domain are copied for every scanner family;
                    // only the Wfd flag depends on the family.
                    decompressedLine.Ambiguity[ii] = Status[ii].Ambiguity;
                    decompressedLine.ADCOverflow[ii] = Status[ii].Saturated;
                    // SnrDomain is cast to int because the exported line stores the domain as a
                    // plain integer.
                    decompressedLine.SNRDomain[ii] = (int)Status[ii].SnrDomain;

                    // For any family other than P20 or P40, Wfd is not exported at all.
                    if( scannerFamily == MarvinFilter.ScannerFamily.P20Family )
                    {
                        // P20 scanners carry Wfd in ArtifactSNR, while P40 scanners carry it in
                        // ArtifactDistanceOrMixedPixel.
                        decompressedLine.ArtifactSNR[ii] = Status[ii].Wfd;
                    }
                    else if( scannerFamily == MarvinFilter.ScannerFamily.P40Family )
                    {
                        //special case in MiuPostprocess
                        decompressedLine.ArtifactDistanceOrMixedPixel[ii] = Status[ii].Wfd;
                    }
                }
                return decompressedLine;
            }
        }

        /// <summary>
        /// Imports the raw data for a single line.
        /// </summary>
        /// <param name="decompressedLine">The decompressed line.</param>
        /// <param name="maxLineNumber">The maximum line number.</param>
        /// <param name="scanningScannerType"></param>
        public override void Import(IP20DecompressedLine decompressedLine, uint maxLineNumber, ScannerType scanningScannerType)
        {
            // The base import fills the line data first, so NumberOfElevations and
            // _decompressedLine are valid before Status is read from them.
            base.Import(decompressedLine, maxLineNumber, scanningScannerType);

            // Only P20 scanners import ambiguity per elevation into Status; other families keep
            // whatever the base import left there.
            MarvinFilter.ScannerFamily scannerFamily = MarvinFilter.ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);
            if( scannerFamily == MarvinFilter.ScannerFamily.P20Family )
            {
                for( int ii = 0; ii < base.NumberOfElevations; ii++ )
                {
                    Status[ii].Ambiguity = base._decompressedLine.Ambiguity[ii];
                }
            }
        }

        /// <summary>
        /// Imports the specified another line.
        /// </summary>
        /// <param name="anotherLine">Another line.</param>
        /// <param name="maxLineNumber">The maximum line number.</param>
        /// <param name="scanningScannerType"></param>
        public void Import(DoubleScanMergerLine anotherLine, uint maxLineNumber, ScannerType scanningScannerType)
        {
            // Before the data is taken over, the other line is given this line's spatial index, so
            // the merged data keeps this line's position. The other line is changed as a side
            // effect.
            anotherLine._decompressedLine.LineSpatialIndex = this._decompressedLine.LineSpatialIndex;
            // The other line's data is passed to the base import, so this line's data and Status
            // come from the second scan.
            base.Import(anotherLine._decompressedLine, maxLineNumber, scanningScannerType);

            MarvinFilter.ScannerFamily scannerFamily = MarvinFilter.ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);
            if( scannerFamily == MarvinFilter.ScannerFamily.P20Family )
            {
                for( int ii = 0; ii < base.NumberOfElevations; ii++ )
                {
                    // The ambiguity is read from the other line's data, and the base import has
                    // just loaded that same data.
                    Status[ii].Ambiguity = anotherLine._decompressedLine.Ambiguity[ii];
                }
            }
        }

        /// <summary>
        /// Atomic compare-and-set of the state, as MixedPixelLine.Transit does for the base state:
        /// switches to 'to' and returns true only when the state is 'from'.
        /// </summary>
        public bool ExactSwitchState(States from, States to)
        {
            lock( this )
            {
                if( this.state == from ) { this.state = to; return true; }
                return false;
            }
        }

        /// <summary>
        /// Emptys this instance.
        /// </summary>
        public override void Empty()
        {
            // The base data is cleared before the lock is taken, so the lock covers only the state
            // reset.
            base.Empty();
            lock( this )
            {
                this.State = States.Empty;
            }
        }

        #endregion Methods

        /// <summary>
        /// The different states in the line Life Cycle.
        /// </summary>
        internal enum States
        {
            /// <summary>
            /// Empty state. The line is initialized or reinitialized
            /// </summary>
            Empty,

            /// <summary>
            /// Importing state, when import starts
            /// </summary>
            ImportingUnfilteredLine,

            /// <summary>
            /// Imported state, after importing
            /// </summary>
            UnfilteredLineImported,

            /// <summary>
            /// MappingNoise state, when noise mapping is started
            /// </summary>
            MappingNoise,

            /// <summary>
            /// NoiseMappingDone state i.e. all noise checks are done
            /// </summary>
            NoiseMappingDone,

            /// <summary>
            /// FilteringDoubleScan state when double scan check is filtered
            /// </summary>
            FilteringDoubleScan,

            /// <summary>
            /// DoubleScanFiltered state i.e. double scan check is done
            /// </summary>
            DoubleScanFiltered,

            /// <summary>
            /// DependencyCountersDecreased state i.e. the dependency counters are decreased
            /// </summary>
            DependencyCountersDecreased,

            /// <summary>
            /// Exporting state when line is being exported
            /// </summary>
            Exporting,

            /// <summary>
            /// Exported state i.e. it can be reset to be used again
            /// </summary>
            Exported,

            /// <summary>
            /// None state, the same as Empty (named by FilterIterators' state helpers)
            /// </summary>
            None = Empty
        };

        /// <summary>
        /// Get the State of line.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public States State
        {
            // The getter locks too, so a reader never sees a state in the middle of being written
            // by another thread.
            get
            {
                lock( this )
                {
                    return state;
                }
            }
            set
            {
                lock( this )
                {
                    this.state = value;
                }
            }
        }
    }
}
