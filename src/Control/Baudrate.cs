namespace Alrinor.Scanning.Control
{
    /// <summary>
    /// Scanner related baudrates.
    /// </summary>
    /// <remarks>
    /// These baudrates must be used to configure the scanner in order to establish a remote connection.
    /// </remarks>
    public enum Baudrate
    {
        /// <summary>
        /// The 4800 baudrate.
        /// </summary>
        Baudrate4800,

        /// <summary>
        /// The 9600 baudrate.
        /// </summary>
        Baudrate9600,

        /// <summary>
        /// The 19200 baudrate.
        /// </summary>
        Baudrate19200,

        /// <summary>
        /// The 38400 baudrate.
        /// </summary>
        Baudrate38400,

        /// <summary>
        /// The 57600 baudrate.
        /// </summary>
        Baudrate57600,

        /// <summary>
        /// The 115200 baudrate.
        /// </summary>
        Baudrate115200,
    }
}
