namespace Alrinor.Scanning.Control
{
    /// <summary>Enumeration to specify if bluetooth should be switched on or off.</summary>
    public enum BluetoothSwitch
    {
        /// <summary>Bluetooth is enabled.</summary>
        On = 0,

        /// <summary>Bluetooth is not enabled.</summary>
        Off = 1,

        /// <summary>Bluetooth should always stay on.</summary>
        AlwaysOn = 2,
    }
}
