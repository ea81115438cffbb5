namespace Alrinor.Scanning.Control
{
    /// <summary>
    /// Specifies how target positions outside the resolution are handled.
    /// </summary>
    public enum OutOfRangeHandling
    {
        /// <summary>
        /// Cancel the scan when a point outside resolution is targeted.
        /// </summary>
        CancelScan,

        /// <summary>
        /// Pass all points and mark those point which are out of resolution.
        /// </summary>
        FlagData
    }
}
