/*
 * Capability table for one scanner type: bool members say which features, setup methods, UI
 * variants and options it has, others give limits such as maximum range, speeds and laser
 * wavelength, and the System.Version members give the lowest version for a feature. Several
 * features appear as a flag plus a MinVersionFor member, such as HasMonitoring with
 * MinVersionForMonitoring and HasTransactions with MinVersionForTransactions.
 */
using Alrinor.Scanning.Data;

namespace Alrinor.Scanning.Measurement
{
    using System;

    public interface IFeatureTable
    {
        ScannerType ScannerType { get; }
        bool IsProductionType { get; }
        bool IsMaxRangeSupported { get; }
        Distance MaxRangeSupported { get; }
        bool ResectionSetupMethodSupported { get; }
        bool SetAzimuthSetMethodSupported { get; }
        bool IsCameraSupported { get; }
        bool IsCheckAndAdjustSupported { get; }
        /// <summary>
        /// Boolean is the same type as bool.
        /// </summary>
        Boolean IsCheckTiltCompensatorSupported { get; }
        bool HasFiberLaser { get; }
        bool HasSensitivity { get; }
        RangeScanMode MaxRangeMode { get; }
        bool HasCustomResolution { get; }
        bool HasResolution0mm8 { get; }
        bool HasQualityOrSensitivitySlider { get; }
        bool HasTargetScan { get; }
        bool HasOrangeColor { get; }
        bool HasAdvancedMmi { get; }
        bool HasStandardMmi { get; }
        bool HasProfilerMmi { get; }

        System.Version MinVersion { get; }
        bool HasSWOptionApiEnabled { get; }
        bool HasSWOptionExternalCamera { get; }
        string WifiAndBtDefaultPrefix { get; }
        bool HasGrayPx0Icons { get; }
        bool HasApiEnabled { get; }

        System.Version MinVersionForCameraFilterV2 { get; }

        bool HasResolutionDistanceOption { get; }

        bool IsTraverseSupported { get; }
        System.Version MinVersionForCameraNewAdv { get; }

        bool IsStoreOnRemoteComputerSupported { get; }
        System.Version MinVersionForStoreOnRemoteComputer { get; }

        /// <summary>
        /// An int, so the wavelength is whole nanometres.
        /// </summary>
        int LaserWavelengthInNanoMeter { get; }
        bool IsEnvironmentalCorrectionSupported { get; }

        System.Version MinVersionForHasWirelessConnections { get; }

        bool HasMonitoring { get; }
        System.Version MinVersionForMonitoring { get; }

        /// <summary>
        /// Speed units differ: azimuth speeds are in milliradians per second, elevation speed in
        /// hertz, so they cannot be compared directly.
        /// </summary>
        double MinAzimuthSpeedInMradPerSec { get; }

        double MinElevationSpeedInHz { get; }

        double MaxAzmuthSpeedInMradSec { get; }
        System.Version MinVersionForMetalCoatedPrism { get; }

        bool HasSynchInfo { get; }
        System.Version MinVersionForSynchInfo { get; }
        bool HasRangeMode { get; }
        System.Version MinVersionForEpcRingBoard { get; }

        bool HasTransactions { get; }
        System.Version MinVersionForTransactions { get; }
    }
}
