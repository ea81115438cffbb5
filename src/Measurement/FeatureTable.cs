/*
 * Describes which features and limits a scanner offers, as values that callers read through
 * IFeatureTable. Most properties have internal setters, so code in the same assembly fills them in
 * and all other code can only read them. The rest are constant: minimum-version thresholds
 * returned as new Version objects, a fixed minimum azimuth speed, flags that are always true, and
 * HasRangeMode, which is derived from MaxRangeMode.
 */
using System;

namespace Alrinor.Scanning.Measurement
{
    public class FeatureTable : IFeatureTable
    {
        /// <summary>
        /// With internal setters, these values stay at their type defaults until code in the
        /// assembly assigns them.
        /// </summary>
        public ScannerType ScannerType { get; internal set; }
        public bool IsProductionType { get; internal set; }
        public bool IsMaxRangeSupported { get; internal set; }
        /// <summary>
        /// This is set independently of IsMaxRangeSupported, and nothing in this class keeps the
        /// two consistent.
        /// </summary>
        public Distance MaxRangeSupported { get; internal set; }
        public bool ResectionSetupMethodSupported { get; internal set; }
        public bool SetAzimuthSetMethodSupported { get; internal set; }
        public bool IsCameraSupported { get; internal set; }
        public bool IsCheckAndAdjustSupported { get; internal set; }
        public bool IsCheckTiltCompensatorSupported { get; internal set; }
        public bool HasFiberLaser { get; internal set; }
        public bool HasSensitivity { get; internal set; }
        public RangeScanMode MaxRangeMode { get; internal set; }
        public bool HasCustomResolution { get; internal set; }
        public bool HasResolution0mm8 { get; internal set; }
        public bool HasQualityOrSensitivitySlider { get; internal set; }
        public bool HasTargetScan { get; internal set; }
        public bool HasOrangeColor { get; internal set; }
        public bool HasAdvancedMmi { get; internal set; }
        public bool HasStandardMmi { get; internal set; }
        public bool HasProfilerMmi { get; internal set; }
        public Version MinVersion { get; internal set; }
        public bool HasSWOptionApiEnabled { get; internal set; }
        public bool HasSWOptionExternalCamera { get; internal set; }
        public string WifiAndBtDefaultPrefix { get; internal set; }
        public bool HasGrayPx0Icons { get; internal set; }
        public bool HasApiEnabled { get; internal set; }

        /// <summary>
        /// Each read builds a new Version with the same fixed numbers, whatever state has been
        /// assigned. Compare it by value, for example with CompareTo.
        /// </summary>
        public Version MinVersionForCameraFilterV2 { get { return new System.Version(2, 7); } }


        public bool HasResolutionDistanceOption { get; internal set; }
        public bool IsTraverseSupported { get; internal set; }

        public Version MinVersionForCameraNewAdv { get { return new System.Version(2, 57); } }

        public bool IsStoreOnRemoteComputerSupported { get; internal set; }
        public Version MinVersionForStoreOnRemoteComputer { get { return new System.Version(2, 57); } }

        /// <summary>The laser wavelength that is emitted by the build-in laser.</summary>
        public int LaserWavelengthInNanoMeter { get; internal set; }
        public bool IsEnvironmentalCorrectionSupported { get; internal set; }

        public Version MinVersionForHasWirelessConnections { get { return new System.Version(2, 62); } }

        /// <summary>
        /// This is fixed at true for every scanner and has no setter, like HasSynchInfo and
        /// HasTransactions.
        /// </summary>
        public bool HasMonitoring {get{return true;}}
        public Version MinVersionForMonitoring { get { return new System.Version(2, 67); } }

        /// <summary>
        /// This is a constant, whereas the elevation minimum and azimuth maximum below are assigned
        /// per device.
        /// </summary>
        public double MinAzimuthSpeedInMradPerSec { get { return 0.1; } }
        public double MinElevationSpeedInHz { get; internal set; }
        public double MaxAzmuthSpeedInMradSec { get; internal set; }
        public Version MinVersionForMetalCoatedPrism { get { return new System.Version(2, 7); } }

        public bool HasSynchInfo { get { return true; } }

        public Version MinVersionForSynchInfo { get { return new System.Version(2, 67); } }

        /// <summary>
        /// True for any MaxRangeMode other than Speed. For example, a table whose MaxRangeMode is
        /// Speed reports false.
        /// </summary>
        public bool HasRangeMode { get { return this.MaxRangeMode != RangeScanMode.Speed; } }

        public Version MinVersionForEpcRingBoard { get { return new System.Version(2, 91); } }

        public bool HasTransactions { get { return true; } }
        public Version MinVersionForTransactions { get { return new System.Version(2, 97); } }
    }
}
