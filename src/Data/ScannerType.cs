/*
 * Enumerations for point skipping, resolution presets, setup methods, result end states and
 * intensity color maps, each with explicit values.
 */
namespace Alrinor.Scanning.Data
{


    using Alrinor.Scanning.Measurement;
    public enum SkipMode
    {
        None = 0,
        MaxPoints = 1,
        MinPoints = 2,
    }
    public enum ResolutionType
    {
        Custom = 0,
        LowRes = 1,
        MedRes = 2,
        HighRes = 3,
        HighestRes = 4,
        /// <summary>
        /// Numeric order does not follow the names: HigherRes is 5 while HighestRes is 4.
        /// </summary>
        HigherRes = 5,
        PreviewRes = 6,
        DetailRes = 7,
    }
    public enum SetupMethod
    {
        StandardSetup = 0 /*00000*/,
        SetAzimuth = 1000,
        KnownBacksight = 1010,
        Resection = 1020,
        CheckBacksight = 1030,
        QuickOrientation = 1040,
        Resection6Parameter = 1050,
        GpsBase = 1060
    }
    public enum ResultState
    {
        None = 0 /*00000*/,
        /// <summary>
        /// Every member from 1010 upward is an Aborted state, so Finished is the only completed
        /// non-None value.
        /// </summary>
        Finished = 1000,
        AbortedByUser = 1010,
        AbortedByError = 1020,
        AbortedByTiltOutOfRange = 1030,
        AbortedByPrismDetected = 1040,
        AbortedByTargetAtElevationCutoff = 1050,
    }
    public enum IntensityColorMap
    {
        Default = 0,
        Cyclone = 1,
    }
}
