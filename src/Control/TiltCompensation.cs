namespace Alrinor.Scanning.Control
{
    /// <summary>Tilt compensation switch.</summary>
    public enum TiltCompensation
    {
        /// <summary>
        /// Turnt the compensation on.
        /// </summary>
        On,

        /// <summary>
        /// Turnt the compensation off.
        /// </summary>
        Off,

        /// <summary>
        /// Always turnt the compensation off.
        /// </summary>
        AlwaysOff
    }
}
