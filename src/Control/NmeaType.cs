namespace Alrinor.Scanning.Control
{
    /// <summary>
    /// Unknown is the default value 0, so an unset field reads as Unknown.
    /// </summary>
    public enum NmeaType
    {
        /// <summary>
        /// The members after Unknown name NMEA sentence types; their order fixes their numeric
        /// values.
        /// </summary>
        Unknown,

        /// <summary>
        /// Shows current time, and Lat and Long for GPS Logger and DGPS Logger.
        /// </summary>
        GGA,

        /// <summary>
        /// Shows latitude, longitude, UTC, and whether the data is valid or not.
        /// </summary>
        GLL,

        /// <summary>
        /// Provides the range and bearing data. Sent when Route Navigate (Nav to destination on route) application is running.
        /// </summary>
        RMB,

        /// <summary>
        /// Sends latitude, longitude, the time, and whether the data is valid or not.
        /// </summary>
        RMC,

        /// <summary>
        /// Time and Date.
        /// </summary>
        ZDA,
    }
}
