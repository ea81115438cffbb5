namespace Alrinor.Scanning.Control
{
    /// <summary>
    /// Specifies the reason of a fault.
    /// </summary>
    public enum DetailedFaultedState
    {
        /// <summary>
        /// Unknown fault occurred.
        /// </summary>
        Unknown,

        /// <summary>
        /// Elevation motor stuck.
        /// </summary>
        ElMotorStuck,

        /// <summary>
        /// External camera, errors during the connection setup.
        /// </summary>
        ExtCamConnectionLost,

        /// <summary>
        /// The initialization of the C10 failed.
        /// </summary>
        InitializationError,

        /// <summary>
        /// Actieve modules have not been updated to the same version.
        /// </summary>
        InconsistentFirmwareVersion,
    }
}
