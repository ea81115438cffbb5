/*
 * Holds two settings types for scanning. ScanStoreConnection is a data-contract record of an
 * address and two port numbers that callers can read but not change after construction, and Clone
 * and CloneT build a new instance from the same three values. FilterParameters is a mutable bundle
 * of scan filter settings whose stored fields are set one by one, while several read-only
 * properties derive filter switches and a threshold from SliderConfig and ScannerType on every
 * read. ConvertToAcFilters writes those stored and derived values over the library defaults of a
 * Measurement.AcFilters.Parameters value, and Clone copies the ten stored fields into a new
 * instance.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Stores the information required to connect to a specific scan database instance.
    /// </summary>
    [DataContract]
    public class ScanStoreConnection : ICloneable
    {
        /// <summary>
        /// Initialize some constant values with their legacy defined values.
        /// </summary>
        public const int DefaultNetTcpPort = 10000;
        /// <summary>
        /// Used together with DefaultNetTcpPort by the single-argument constructor, so new
        /// ScanStoreConnection(address) gives ports 10000 and 10001.
        /// </summary>
        public const int DefaultBinaryRpcPort = 10001;

        /// <summary>
        /// Every member in both classes carries NoInlining, which keeps the JIT from inlining the
        /// call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ScanStoreConnection(string address)
        {
            // The address is stored as given; no check is made here for null or empty text.
            this.Address = address;
            this.NetTcpPort = DefaultNetTcpPort;
            this.BinaryRpcPort = DefaultBinaryRpcPort;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ScanStoreConnection(string address, int netTcpPort, int binaryRpcPort)
        {
            // Port values are stored without a range check, so zero or negative numbers pass
            // through unchanged.
            this.Address = address;
            this.NetTcpPort = netTcpPort;
            this.BinaryRpcPort = binaryRpcPort;
        }

        /// <summary>
        /// DataContractSerializer fills these data members through the private setters without
        /// running either constructor, so a deserialized instance takes all three values from the
        /// stream.
        /// </summary>
        [DataMember]
        public string Address { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public int NetTcpPort { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public int BinaryRpcPort { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Clone()
        {
            // The untyped ICloneable copy just returns the typed result of CloneT.
            return CloneT();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ScanStoreConnection CloneT()
        {
            // Builds through the three-argument constructor, so the copy keeps this instance's
            // ports rather than the defaults; the address string reference is shared, which is
            // harmless because strings are immutable.
            return new ScanStoreConnection(this.Address, this.NetTcpPort, this.BinaryRpcPort);
        }
    }

    /// <summary>
    /// Class for bundling filter parameters and convert them to ac filters parameters.
    /// </summary>
    public class FilterParameters : ICloneable
    {
        /// <summary>
        /// These ten fields are the only stored state; every other property below is computed from
        /// them on each read, and Clone copies exactly these.
        /// </summary>
        private uint _numberOfLines;
        private uint _scannedLines;
        private uint _lineSize;
        private double _angleSpacing;
        private int _sliderConfig;
        private bool _filterSaturated;
        private bool _filterMixedPixels;
        private bool _doSmoothing;
        private ScannerType _scannerType;
        private int _maximumRange;

        public uint NumberOfLines
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _numberOfLines; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _numberOfLines = value; }
        }

        public uint ScannedLines
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _scannedLines; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _scannedLines = value; }
        }

        public uint LineSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _lineSize; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _lineSize = value; }
        }

        public double AngleSpacing
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _angleSpacing; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _angleSpacing = value; }
        }

        public int SliderConfig
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _sliderConfig; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _sliderConfig = value; }
        }

        public bool FilterSaturated
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _filterSaturated; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _filterSaturated = value; }
        }

        public bool FilterMixedPixels
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _filterMixedPixels; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _filterMixedPixels = value; }
        }

        public bool DoSmoothing
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _doSmoothing; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _doSmoothing = value; }
        }

        public ScannerType ScannerType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _scannerType; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _scannerType = value; }
        }

        public int MaximumRange
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _maximumRange; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _maximumRange = value; }
        }

        public bool FilterAmbiguity
        {
            // True for every SliderConfig value except BumpOffAmbiguityOff, including numbers that
            // match no enum member.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SliderConfig != (int)MixedPixelFilterSetting.BumpOffAmbiguityOff; }
        }

        public bool FilterBumps
        {
            // Bump filtering is off for both BumpOff and BumpOffAmbiguityOff and on for every
            // other slider value.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SliderConfig != (int)MixedPixelFilterSetting.BumpOff && SliderConfig != (int)MixedPixelFilterSetting.BumpOffAmbiguityOff; }
        }

        public uint LineCount
        {
            // Takes the smaller of the two counts, so if 1000 lines are planned but 640 were
            // scanned the filters see 640.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Math.Min(NumberOfLines, ScannedLines); }
        }

        public bool UseMixedPixelWfdFlag
        {
            // Only the High slider setting turns on the WFD flag for mixed pixel detection.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return SliderConfig == (int)MixedPixelFilterSetting.High; }
        }

        public double ThreshFValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Switches on raw integers rather than the enum names used by the properties
                // above; case 0 is the only one that also depends on the scanner type.
                switch (SliderConfig)
                {
                    case 0: // "Slider config BaseScan, use the default threshold value" 
                        // A ScanStationP40 gets 100 here, every other scanner type 144.
                        return ScannerType == ScannerType.ScanStationP40 ? 100 : 144;                        

                    case 1: // "Slider config BaseScan+: increase mixed pixel filtering"
                        return 64;

                    case 2: // "Only WFD-Mixedpixels, but less mixed pixels"
                        return 16;

                    // Any other slider value, negative numbers included, falls back to the same 64
                    // as case 1.
                    default:
                        return 64;
                }
            }
        }

        public Tuple<bool, bool, double, ScannerType> MixedPixelConfiguration
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A new tuple is built on every read, so it is a snapshot of the current settings
                // and does not follow later changes.
                return Tuple.Create(UseMixedPixelWfdFlag, FilterSaturated, ThreshFValue, ScannerType);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Measurement.AcFilters.Parameters ConvertToAcFilters()
        {
            Measurement.AcFilters.Parameters parameters = default(Measurement.AcFilters.Parameters);

            // The defaults have to be written first; each assignment below overwrites one default,
            // and fields not assigned here keep the value SetDefaultParameters wrote.
            Measurement.AcFilters.SetDefaultParameters(ref parameters);
            // Convert.ToByte turns true into 1 and false into 0 for the byte-typed switches.
            parameters.RunAmbiguityFilter = Convert.ToByte(FilterAmbiguity);
            parameters.RunMixedPixelDetection = Convert.ToByte(FilterMixedPixels);
            parameters.LineCount = LineCount;
            parameters.LineSize = LineSize;
            // The double threshold is narrowed to float; all values ThreshFValue can return (16,
            // 64, 100, 144) are exactly representable.
            parameters.MixedPixelDetection_ThresholdF = (float)ThreshFValue;
            // This distance difference, the outlier sigma and the neighbourhood minimum below are
            // fixed numbers, not taken from any property of this class.
            parameters.MixedPixelDetection_ThresholdDistanceDiff = 10;
            // FilterSaturated drives both this mixed pixel option and the smoothing option further
            // down, so toggling it affects both filters.
            parameters.MixedPixelDetection_OverwriteSaturatedPoints = Convert.ToByte(FilterSaturated);
            parameters.MixedPixelDetection_UseWfdFlags = Convert.ToByte(UseMixedPixelWfdFlag);
            parameters.MixedPixelDetection_Outlier_Sigma = 5;
            parameters.MixedPixelDetection_Dilate_MinimumNeighbourhoodPixels = 3;
            // The scanner type is reduced to the two-value filter library type through
            // AcFilterScannerType.
            parameters.Type = AcFilterScannerType;

            parameters.RunSmoothingFilter = Convert.ToByte(DoSmoothing);
            parameters.SmoothingFilter_FilterSaturatedPoints = Convert.ToByte(FilterSaturated);
            // Artefact point smoothing is always written as 0, whatever the other settings are.
            parameters.SmoothingFilter_FilterArtefactPoints = Convert.ToByte(false);

            parameters.RunBumpFilter = Convert.ToByte(FilterBumps);
            parameters.MaximumRange = MaximumRange;
            return parameters;
        }

        public Measurement.AcFilters.ScannerType AcFilterScannerType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Seven scanner types map to P25; any value not listed in these cases maps to P20.
                switch (ScannerType)
                {
                    case ScannerType.ScanStationPx0:
                    case ScannerType.ScanStationP30:
                    case ScannerType.ScanStationP40:
                    case ScannerType.ScanStationP1x:
                    case ScannerType.ScanStationP16:
                    case ScannerType.ProfilerP02:
                    case ScannerType.ScanStationP50:
                        return Measurement.AcFilters.ScannerType.P25;
                    default:
                        return Measurement.AcFilters.ScannerType.P20;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Clone()
        {
            // Copies through the public setters into a new instance; derived properties need no
            // copying because the clone recomputes them from these ten values.
            var clone = new FilterParameters()
            {
                NumberOfLines = NumberOfLines,
                ScannedLines = ScannedLines,
                LineSize = LineSize,
                AngleSpacing = AngleSpacing,
                SliderConfig = SliderConfig,
                FilterSaturated = FilterSaturated,
                FilterMixedPixels = FilterMixedPixels,
                DoSmoothing = DoSmoothing,
                ScannerType = ScannerType,
                MaximumRange = MaximumRange
            };

            return clone;
        }
    }
}
