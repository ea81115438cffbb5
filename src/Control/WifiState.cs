namespace Alrinor.Scanning.Control
{
    /// <summary>Wifi state.</summary>
    public enum WifiState
    {
        /// <summary>Wifi disabled.</summary>
        Disabled = 0,

        /// <summary>Wifi disabling.</summary>
        Disabling = 1,

        /// <summary>Wifi enabled.</summary>
        Enabled = 2,

        /// <summary>Wifi enabling.</summary>
        Enabling = 3,

        /// <summary>Wifi connected.</summary>
        Connected = 4,

        /// <summary>Wifi connecting.</summary>
        Connecting = 5,

        /// <summary>Wifi unknown.</summary>
        Unknown = 6,
    }
}
