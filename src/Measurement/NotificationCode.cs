/*
 * Identifies each notification condition, from internal and disk errors to unsupported scan
 * settings and sensor or power problems; the values count up from InternalError at 0.
 */
namespace Alrinor.Scanning.Measurement
{
    public enum NotificationCode
    {
        InternalError,
        NotEnoughSpaceInDisk,
        MeasurementFinished,
        NoProjectSpecified,
        InvalidProject,
        TiltOutOfRange,
        PrismDetected,
        TargetAtElevationCutoff,
        /// <summary>
        /// This code and the following ones up to HighSensitivityNotSupported report scan settings
        /// that are not supported.
        /// </summary>
        QualityNotSupported,
        RangeModeNotSupported,
        LongRangeModesNotSupported,
        ResolutionNotSupported,
        SensitivityNotSupported,
        HighSensitivityNotSupported,
        SensorNotReady,
        EDMNotReady,
        LwpoGenerationFailed,
        PowerLow,
    }
}
