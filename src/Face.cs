namespace Alrinor.Scanning
{
    /// <summary>
    /// Face of the scanner.
    /// </summary>
    [System.Flags]
    public enum Face
    {
        /// <summary>
        /// No face given.
        /// </summary>
        Undefined = 0x00,

        /// <summary>
        /// Face I is normal position.
        /// </summary>
        I = 0x01,

        /// <summary>
        /// Face II is after turning horizontal axis 180° to Face I.
        /// </summary>
        II = 0x02,
    }
}
