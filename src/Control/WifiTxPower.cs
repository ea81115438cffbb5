namespace Alrinor.Scanning.Control
{
    /// <summary>Enumerator to set the tx power of the wifi access point.</summary>
    /// <remarks>The available percentage values depend on the attached USB-WLAN dongle</remarks>
    public enum WifiTxPower
    {
        /// <summary>
        /// Values run from 0 for full power up to 4 for the lowest, so a higher number means less
        /// power.
        /// </summary>
        TxPower_100,
        TxPower_75,
        TxPower_50,
        TxPower_25,
        TxPower_Lowest
    }
}
