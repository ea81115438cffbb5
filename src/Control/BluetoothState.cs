namespace Alrinor.Scanning.Control
{
    /// <summary>Bluetooth state.</summary>
    public enum BluetoothState
    {
        /// <summary>Bluetooth disabled.</summary>
        Disabled = 0,

        /// <summary>Bluetooth disabling.</summary>
        Disabling = 1,

        /// <summary>Bluetooth enabled.</summary>
        Enabled = 2,

        /// <summary>Bluetooth enabling.</summary>
        Enabling = 3,

        /// <summary>Bluetooth connected.</summary>
        Connected = 4,

        /// <summary>Bluetooth connecting.</summary>
        Connecting = 5,

        /// <summary>Bluetooth unknown state.</summary>
        Unknown = 6,

        /// <summary>Failed to update.</summary>
        Failed = 7,
    }
}
