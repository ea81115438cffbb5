namespace Alrinor.Scanning.Control
{
    /// <summary>Enumeration to specify when wifi should be turned on or off.</summary>
    /// <remarks>At the moment wifi will be turned off if either wifi or hibernate mode is set.</remarks>
    public enum WifiSwitch
    {
        /// <summary>Wifi is enabled.</summary>
        On = 0,

        /// <summary>Wifi is not enabled.</summary>
        Off = 1,

        /// <summary>Wifi should always stay on.</summary>
        AlwaysOn = 2,
    }
}
