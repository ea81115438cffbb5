using Alrinor.Scanning.Data;
using System;

namespace Alrinor.Scanning.Measurement
{
    #region class NoiseFilter

    /// <summary>
    /// Class for noise filtering in GPU PO.
    /// </summary>
    public class NoiseFilter
    {
        #region members

        /// <summary>
        /// Dimension of <see cref="NoiseFilter"/>.
        /// </summary>
        public const int DIM = 7;

        /// <summary>
        /// Multiplier used in <see cref="NoiseFilter.CalculateThreshold"/>.
        /// </summary>
        public const float MULTIPLIER = 5f;

        /// <summary>
        /// Rows follow _intensitySteps (5 entries) and columns follow _rangeSteps (13 entries).
        /// CalculateThreshold indexes this as [intensity step, range step], so both tables must
        /// keep that shape.
        /// </summary>
        private static readonly float[,] _accuracyTable = new float[,] // Empirically measured, truncated and interpolated look-up table for accuracy.
        {
            {0.020f,  0.020f,  0.0110f, 0.0070f, 0.0060f, 0.0060f, 0.0040f, 0.00350f, 0.0060f, 0.0110f, 0.0155f, 0.0230f, 0.075f},
            {0.020f,  0.020f,  0.0110f, 0.0070f, 0.0060f, 0.0060f, 0.0040f, 0.00350f, 0.0060f, 0.0110f, 0.0155f, 0.0230f, 0.075f},
            {0.014f,  0.014f,  0.0055f, 0.0030f, 0.0028f, 0.0028f, 0.0028f, 0.00200f, 0.0028f, 0.0043f, 0.0062f, 0.0085f, 0.029f},
            {0.004f,  0.004f,  0.0020f, 0.0016f, 0.0015f, 0.0015f, 0.0015f, 0.00125f, 0.0015f, 0.0020f, 0.0025f, 0.0030f, 0.009f},
            {0.004f,  0.004f,  0.0020f, 0.0016f, 0.0015f, 0.0015f, 0.0015f, 0.00125f, 0.0015f, 0.0020f, 0.0025f, 0.0030f, 0.009f},
        };
        private static readonly float[,] _accuracyTableRev11 = new float[,] // Empirically measured, truncated and interpolated look-up table for accuracy.
        {
            {0.0240f, 0.0240f, 0.0260f, 0.0220f, 0.0180f, 0.0180f, 0.0180f, 0.0180f, 0.0260f, 0.0360f, 0.0500f, 0.0660f, 0.300f},
            {0.0060f, 0.0060f, 0.0065f, 0.0055f, 0.0045f, 0.0045f, 0.0045f, 0.0045f, 0.0065f, 0.0090f, 0.0125f, 0.0165f, 0.075f},
            {0.0040f, 0.0040f, 0.0040f, 0.0040f, 0.0030f, 0.0030f, 0.0030f, 0.0030f, 0.0040f, 0.0050f, 0.0065f, 0.0085f, 0.029f},
            {0.0025f, 0.0025f, 0.0025f, 0.0025f, 0.0020f, 0.0020f, 0.0020f, 0.0020f, 0.0025f, 0.0030f, 0.0035f, 0.0040f, 0.009f},
            {0.0025f, 0.0025f, 0.0025f, 0.0025f, 0.0020f, 0.0020f, 0.0020f, 0.0020f, 0.0025f, 0.0030f, 0.0035f, 0.0040f, 0.009f},
        };
        /// <summary>
        /// Must ascend, with one entry per accuracy-table row. Intensities are expected within 0 to
        /// 1, the span of these steps.
        /// </summary>
        private static readonly float[] _intensitySteps = new float[] // Empirically measured, truncated and interpolated look-up table for accuracy.
        {
            0.00f, 0.05f, 0.10f, 0.60f, 1.00f,
        };
        private static readonly float[] _intensityStepsRev11 = new float[] // Empirically measured, truncated and interpolated look-up table for accuracy.
        {
            0.00f, 0.13f, 0.33f, 0.73f, 1.00f,
        };
        /// <summary>
        /// Must strictly ascend, with one entry per accuracy-table column; equal neighbours would
        /// divide by zero in the slope table. Ranges are expected within 0 to 150.
        /// </summary>
        private static readonly float[] _rangeSteps = new float[] // Empirically measured, truncated and interpolated look-up table for accuracy.
        {
            0.00f, 1.0f, 4.0f, 7.0f, 11.0f, 12.0f, 13.0f, 14.0f, 28.0f, 40.0f, 50.0f, 60.0f, 150.0f,
        };

        // Look-up tables selected by the hardware revision
        private float[,] _activeAccuracyTable;
        /// <summary>
        /// These belong to each instance and are selected once by its constructor.
        /// </summary>
        private float[] _activeIntensitySteps;

        // Fields used in score filtering
        private IDecompressedLine[] _lines;
        private bool _tablesInitialized;
        /// <summary>
        /// Per intensity row, this holds the slope of accuracy over each range interval, so it has
        /// one column fewer than the accuracy table.
        /// </summary>
        private float[,] _accuracySlopes;
        private float _intensitySlope;
        private float _accuracy;
        private float _qualityFactor;
        private int _points;

        // Arrays used internally, allocated once.
        private float[] _filteredRange;
        private float[] _filteredIntensity;
        /// <summary>
        /// All 49 weights equal 1/49. The filtered value is divided by the weight sum, so only
        /// their ratios matter.
        /// </summary>
        private float[,] _weights = new float[DIM, DIM];
        private float[,] _mask = new float[DIM, DIM];
        /// <summary>
        /// Holds the range-interpolated accuracy for the two intensity rows that bracket the
        /// current intensity.
        /// </summary>
        private float[] _accuracyAtRange = new float[_accuracyTable.GetLength(0)];

        #endregion

        #region c'tor

        /// <summary>
        /// Ctor for <see cref="NoiseFilter"/>.
        /// </summary>
        public NoiseFilter(QualityType quality, int points, Version hwRevision)
        {
            // Number of points per line. Every line passed to FilterRangeInLine must have at least
            // this many Range and Intensity values.
            this._points = points;
            // Allocated once and handed out as the returned line's arrays, so each
            // FilterRangeInLine call overwrites the previous result. Callers must copy whatever
            // they keep.
            this._filteredRange = new float[this._points];
            this._filteredIntensity = new float[this._points];

            if (!this._tablesInitialized)
            {
                // A null revision is treated as 1.0.1, which selects the default tables.
                this.SelectLookupTables((hwRevision == null) ? new Version(1, 0, 1) : hwRevision);
            }
            // Throws NotSupportedException for quality modes not listed in
            // InitializeQualityFactor.
            this.InitializeQualityFactor(quality);
            this.InitializeWeights();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Filters the range in line.
        /// </summary>
        /// <param name="lines">Lines which are to be filtered.</param>
        /// <returns>A IDecompressedLine which represents the filtered line and a score.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Tuple<IDecompressedLine, FilterResult> FilterRangeInLine(IDecompressedLine[] lines)
        {
            // Requires exactly DIM lines with non-decreasing LineSpatialIndex. The centre line,
            // lines[3], is the one being filtered.
            CheckLines(lines);
            this._lines = lines;
            int idx = 0;
            int preFiltered = 0;
            FilterResult result = new FilterResult(this._points);
            // Needed because the buffer is reused: the first and last three points are never
            // written below and must read 0.
            this.ResetFilteredRange();
            float meanRange, meanIntesity, t, weightSum, weightedSum, scoreSum;
            for (int i = 0; i < this._points; i++)
            {
                // Intensity passes through from the centre line; only the edge points are
                // overwritten afterwards.
                this._filteredIntensity[i] = this._lines[3].Intensity[i];
            }
            // The 7x7 window spans x-3..x+3, so the three points at each end have no full window
            // and are skipped.
            for (int x = 3; x < this._points - 3; x++)
            {
                meanRange = this._lines[3].Range[x];
                meanIntesity = this._lines[3].Intensity[x];
                // A negative range or intensity marks an invalid point. It is copied unchanged and
                // gets no score.
                if (meanIntesity < 0 || meanRange < 0)
                {
                    this._filteredRange[x] = meanRange;
                    this._filteredIntensity[x] = meanIntesity;
                    continue;
                }
                t = this.CalculateThreshold(meanRange, meanIntesity);
                this.FillMask(meanRange, t, x);
                weightedSum = 0;
                weightSum = 0f;
                scoreSum = 0f;
                for (int xs = 0; xs < DIM; xs++)
                {
                    for (int ys = 0; ys < DIM; ys++)
                    {
                        // With equal weights this is the mean of the accepted ranges; for example,
                        // accepted values 10.00, 10.02 and 9.98 give 10.00.
                        weightedSum += this._mask[xs, ys] * this._weights[xs, ys] * this._lines[xs].Range[x - 3 + ys];
                        weightSum += this._mask[xs, ys] * this._weights[xs, ys];
                        scoreSum += this._mask[xs, ys];
                    }
                }
                result.qs[x] = scoreSum;
                // A score of 1 means only the centre point was accepted. The range is then
                // unchanged, and the point is not counted as filtered.
                if (scoreSum != 1f)
                {
                    idx++;
                }
                // The centre point always matches itself, so weightSum is positive as long as the
                // threshold is positive.
                this._filteredRange[x] = (1 / weightSum) * weightedSum;
            }
            //Prefilter first and last 3 points.
            for (int i = 0; i < 3; i++)
            {
                // A negative intensity is the invalid marker tested in the loop above; here it
                // flags the edge points.
                this._filteredIntensity[i] = P20DecompressedLine.InvalidIntensity;
            }
            for (int i = this._filteredIntensity.Length - 1; i >= this._filteredIntensity.Length - 3; i--)
            {
                this._filteredIntensity[i] = P20DecompressedLine.InvalidIntensity;
            }

            var aggIline = lines[3];
            var aggOline = aggIline.ShallowCopy();
            aggOline.Range = this._filteredRange;
            aggOline.Intensity = this._filteredIntensity;
            result.DeletedPoints = preFiltered;
            result.FilteredPoints = idx;

            return new Tuple<IDecompressedLine, FilterResult>(aggOline, result);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Checks if the current number of points match the filter size and if the Ids are in the order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void CheckLines(IDecompressedLine[] lines)
        {
            // Guards the fixed [3] and [xs] indexing below, which assumes exactly seven lines.
            if (lines.Length != NoiseFilter.DIM)
            {
                throw new Exception(string.Format("Not the right Number of lines in the filter: {0} instead of {1}!", lines.Length, NoiseFilter.DIM));
            }
            
            // Check if the lines are in the right order
            int idx = 0;
            int last = lines[idx].LineSpatialIndex;

            do
            {
                idx++;
                int next = lines[idx].LineSpatialIndex;

                // Indices must not decrease. Equal indices pass, and a next index of 0 passes
                // after any value.
                if (next < last && next != 0)
                {
                    throw new Exception("Lines are not in order!");
                }
                last = lines[idx].LineSpatialIndex;
            } while (idx < DIM - 1);
        }

        /// <summary>
        /// Fills the filter mask for the currect line. Points which are close to the meanRange are good points.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void FillMask(float meanRange, float threshold, int idy)
        {
            // Initialize the filter mask to absence, for each point.
            ResetMask();
            // Set the filtermask to one for each point that is close to the mean range of the current line
            for (int xk = 0; xk < DIM; xk++)
            {
                for (int yk = 0; yk < DIM; yk++)
                {
                    // A neighbour is accepted if it lies within the threshold of the centre range
                    // and is not the -1 invalid marker. The offset DIM>>1 = 3 centres the window
                    // on idy.
                    if (System.Math.Abs(this._lines[xk].Range[idy - (NoiseFilter.DIM >> 1) + yk] - meanRange) < threshold
                        && _mask[xk, yk] == -1
                        && this._lines[xk].Range[idy - (NoiseFilter.DIM >> 1) + yk] != -1.0f)
                    {
                        this._mask[xk, yk] = 1;
                    }
                    else
                    {
                        this._mask[xk, yk] = 0;
                        // A rejected point also rejects its mirror through the centre, and the ==
                        // -1 test stops that rejection from being undone later. The accepted set
                        // therefore stays point-symmetric, and with equal weights a linear slope
                        // across the window averages out to the centre value.
                        this._mask[6 - xk, 6 - yk] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the threshold depending on the mode used by the Device.
        /// </summary>
        /// <param name="a">The quality of the scan.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitializeQualityFactor(QualityType a)
        {
            // Factors grow by sqrt(2) per step (0.5, 0.707, 1, 1.414, 2, 2.828) and divide the
            // threshold, so a factor of 2 halves it and 0.5 doubles it.
            switch (a)
            {
                case QualityType.Acc1_MovMean0:
                case QualityType.LaserPointerOff:
                    this._qualityFactor = 0.5f;
                    break;
                case QualityType.Acc2_MovMean0:
                    this._qualityFactor = (float)(1 / Math.Sqrt(2));
                    break;
                case QualityType.Acc1_MovMean4:
                case QualityType.Acc4_MovMean0:
                    this._qualityFactor = 1.0f;
                    break;
                case QualityType.Acc2_MovMean4:
                case QualityType.Acc8_MovMean0:
                    this._qualityFactor = (float)Math.Sqrt(2);
                    break;
                case QualityType.Acc4_MovMean4:
                case QualityType.Acc16_MovMean0:
                    this._qualityFactor = 2.0f;
                    break;
                case QualityType.Acc8_MovMean4:
                case QualityType.Acc32_MovMean0:
                    this._qualityFactor = (float)Math.Sqrt(8);
                    break;
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Calculates the threshold used to filter the points.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private float CalculateThreshold(float meanRange, float meanIntesity)
        {
            int x = 0;
            // x is the range interval with _rangeSteps[x] < range <= _rangeSteps[x+1]. A range
            // equal to a step uses the interval below it, and 0 uses interval 0.
            while (NoiseFilter._rangeSteps[x + 1] < meanRange) { x++; }
            int y = 0;
            // y picks the intensity interval the same way in the active intensity steps.
            while (this._activeIntensitySteps[y + 1] < meanIntesity) { y++; }
            for (int i = y; i <= y + 1; i++)
            {
                // Linear interpolation along range for the two bracketing intensity rows, using
                // the precomputed slopes.
                this._accuracyAtRange[i] = this._activeAccuracyTable[i, x] + this._accuracySlopes[i, x] * (meanRange - NoiseFilter._rangeSteps[x]);
            }
            this._intensitySlope = (this._accuracyAtRange[y + 1] - this._accuracyAtRange[y]) / (this._activeIntensitySteps[y + 1] - this._activeIntensitySteps[y]);
            // This is linear interpolation along intensity. Example with the default tables: range
            // 4 and intensity 0.6 give x = 1, y = 2 and an accuracy equal to table[3,2] = 0.0020.
            this._accuracy = this._intensitySlope * (meanIntesity - this._activeIntensitySteps[y]) + this._accuracyAtRange[y];

            // For that example with quality factor 1, the threshold is 0.0020 * 5 / 1 = 0.01; a
            // factor of 2 makes it 0.005.
            return this._accuracy * NoiseFilter.MULTIPLIER / this._qualityFactor;
        }

        /// <summary>
        /// Changes the used lookup tables depending on the HW version.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SelectLookupTables(Version hwRevision)
        {
            if (hwRevision == new Version(1, 1, 1))
            {
                _activeAccuracyTable = _accuracyTableRev11;
                _activeIntensitySteps = _intensityStepsRev11;
            }
            else if (hwRevision == new Version(1, 1, 0))
            {
                _activeAccuracyTable = _accuracyTableRev11;
                _activeIntensitySteps = _intensityStepsRev11;
            }
            else
            {
                _activeAccuracyTable = _accuracyTable;
                _activeIntensitySteps = _intensitySteps;
            }

            // the calculation of the slopes is expensive, so in order to become faster we are calculating the array just once and store the result
            this._accuracySlopes = new float[_activeAccuracyTable.GetLength(0), _activeAccuracyTable.GetLength(1) - 1];
            // Here x walks the intensity rows and y the range intervals, the reverse of the names
            // used in CalculateThreshold.
            for (int x = 0; x < _activeAccuracyTable.GetLength(0); x++)
            {
                for (int y = 0; y < _activeAccuracyTable.GetLength(1) - 1; y++)
                {
                    // Example for the default table, row 0, last interval: (0.075 - 0.023) / (150
                    // - 60) ≈ 0.000578 accuracy per range unit.
                    this._accuracySlopes[x, y] = (_activeAccuracyTable[x, y + 1] - _activeAccuracyTable[x, y]) / (NoiseFilter._rangeSteps[y + 1] - NoiseFilter._rangeSteps[y]);
                }
            }
            this._tablesInitialized = true;
        }

        /// <summary>
        /// Initializes the masks matrix.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ResetMask()
        {
            for (int dim0 = 0; dim0 < NoiseFilter.DIM; dim0++)
            {
                for (int dim1 = 0; dim1 < NoiseFilter.DIM; dim1++)
                {
                    // -1 means undecided. FillMask uses it to tell untested points apart from ones
                    // already rejected through their mirror.
                    this._mask[dim0, dim1] = -1;
                }
            }
        }

        /// <summary>
        /// Initializes the filter matrix with equal weights.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitializeWeights()
        {
            for (int dim0 = 0; dim0 < NoiseFilter.DIM; dim0++)
            {
                for (int dim1 = 0; dim1 < NoiseFilter.DIM; dim1++)
                {
                    this._weights[dim0, dim1] = 1f / (NoiseFilter.DIM * NoiseFilter.DIM);
                }
            }
        }

        /// <summary>
        /// Resets the filtered line.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ResetFilteredRange()
        {
            for (int i = 0; i < this._points; i++)
            {
                this._filteredRange[i] = 0;
            }
        }

        #endregion
    }

    #endregion

    #region class AcFiltersException

    /// <summary>
    /// Provides a class for exception handling.
    /// </summary>
    public class AcFiltersException : Exception
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AcFiltersException(string message) : base(message)
        {
        }
    }
    #endregion

    #region class AcFiltersApi

    /// <summary>
    /// Provides the C#-API for AcFilters.cs.
    /// </summary>
    public class AcFiltersApi : IDisposable
    {
        #region members

        /// <summary>
        /// Handle of the native instance, passed to every AcFilters call. It is released only by
        /// Dispose, since the class has no finalizer.
        /// </summary>
        private readonly UInt64 nativePointer;
        #endregion

        #region c'tor

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AcFiltersApi()
        {
            nativePointer = AcFilters.New();
            // The native error state is checked after each call and turned into an
            // AcFiltersException carrying the native message.
            HasToThrow();
        }
        #endregion

        #region public methods

        /// <summary>
        /// Releases native instance.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            AcFilters.Release(nativePointer);
        }

        /// <summary>
        /// Determines whether an error has occured on native site.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        bool HasError()
        {
            return AcFilters.ErrorOccured(nativePointer);
        }

        /// <summary>
        /// If an error occured on native site this method 
        /// will return the associated error message.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string ErrorMessage()
        {
            return AcFilters.ErrorMessage(nativePointer);
        }

        /// <summary>
        /// Throws an <see cref="AcFiltersException"/> in case an error occured.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void HasToThrow()
        {
            if (AcFilters.ErrorOccured(nativePointer))
            {
                var message = AcFilters.ErrorMessage(nativePointer);
                throw new AcFiltersException(message);
            }
        }

        /// <summary>
        /// Returns the number of accelerating devices.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public uint DeviceCount()
        {
            var result = AcFilters.DeviceCount(nativePointer);
            HasToThrow();
            return result;
        }

        /// <summary>
        /// Returns the device name of the 'index' th index device.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string DeviceName(uint device)
        {
            var result = AcFilters.DeviceName(nativePointer, device);
            HasToThrow();
            return result;
        }

        /// <summary>
        /// Returns the platform name of the 'index' th index device.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string DevicePlatformName(uint device)
        {
            var result = AcFilters.DevicePlatformName(nativePointer, device);
            HasToThrow();
            return result;
        }

        /// <summary>
        /// Returns the device type of the 'index' th index device.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AcFilters.DeviceType AcceleratorDeviceType(uint device)
        {
            var result = AcFilters.AcceleratorDeviceType(nativePointer, device);
            HasToThrow();
            return result;
        }

        /// <summary>
        /// Returns the open cl version of the 'index' th index device.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string DeviceOpenClVersion(uint device)
        {
            var result = AcFilters.DeviceOpenClVersion(nativePointer, device);
            HasToThrow();
            return result;
        }

        /// <summary>
        /// Initialize an instance using the 'index' th index device.
        /// Returns false if an error occured on native site.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool TryInitializeUsingDevice(uint device, AcFilters.Parameters parameters)
        {
            AcFilters.InitializeUsingDevice(nativePointer, device, parameters);
            // Reports failure through the return value instead of an exception.
            return !HasError();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void InitializeUsingDevice(uint device, AcFilters.Parameters parameters)
        {
            AcFilters.InitializeUsingDevice(nativePointer, device, parameters);
            HasToThrow();
        }

        /// <summary>
        /// Call back methods to be provided.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Tuple<AcFilters.HasNextCallback, AcFilters.ReadNextCallback> RegisterInputCallbacks(Func<uint, byte> hasNextFunc, Action<uint, AcFilters.ScanLine> readNextFunc)
        {
            var result = AcFilters.RegisterInputCallbacks(nativePointer, hasNextFunc, readNextFunc);
            HasToThrow();
            return result;
        }

        /// <summary>
        /// Call back methods to be provided.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AcFilters.WriteNextCallback RegisterOutputCallbacks(Action<uint, AcFilters.ScanLine> writeNextFunc)
        {
            var result = AcFilters.RegisterOutputCallbacks(nativePointer, writeNextFunc);
            HasToThrow();
            return result;
        }

        /// <summary>
        /// Run the filter synchronously..
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Run()
        {
            AcFilters.Run(nativePointer);
            HasToThrow();
        }

        /// <summary>
        /// Cancel
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Cancel()
        {
            AcFilters.Cancel(nativePointer);
            HasToThrow();
        }

        /// <summary>
        /// Show statistics
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Statistics()
        {
            var result = AcFilters.Statistics(nativePointer);
            HasToThrow();
            return result;
        }
        #endregion
    }
    #endregion
}
