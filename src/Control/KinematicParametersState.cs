namespace Alrinor.Scanning.Control
{
    /// <summary>
    /// Send from AS to CS to indicate state of spe related calibrations.
    /// </summary>
    public enum KinematicParametersState
    {
        /// <summary>
        /// No calibration done.
        /// </summary>
        NoCal,

        /// <summary>
        /// A single temperature calibration was done.
        /// </summary>
        SingleTemperatureCal,

        /// <summary>
        /// A single temperature calibration was done reusing known damped parameters.
        /// </summary>
        SingleTemperatureReCal,

        /// <summary>
        /// A valid calibration is present.
        /// </summary>
        ValidCal,
    }
}
