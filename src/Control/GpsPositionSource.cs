namespace Alrinor.Scanning.Control
{
    /// <summary>
    /// Unknown is the default value 0, so an unset source reads as Unknown.
    /// </summary>
    public enum GpsPositionSource
    {
        Unknown,

        /// <summary>
        /// Bluetooth GPS
        /// </summary>
        Bluetooth,

        /// <summary>
        /// Wifi GPS
        /// </summary>
        Wifi
    }
}
