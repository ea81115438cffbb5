namespace Alrinor.Scanning
{
    using System;

    /// <summary>
    /// Interface to access environment variables.
    /// </summary>
    public interface IScannerEnvironment
    {
        /// <summary>
        /// Gets the path to the folder where station user data can be stored.
        /// </summary>
        string DataFolder { get; }

        /// <summary>
        /// Gets the path to the device local factory licensing folder.
        /// </summary>
        string FactoryLicensingFolder { get; }

        /// <summary>
        /// Gets the path to the device local factory machine config folder.
        /// </summary>
        string FactoryMachineConfigFolder { get; }

        /// <summary>
        /// Gets the path to the log folder.
        /// </summary>
        string LogFolder { get; }

        /// <summary>
        /// Gets SBC version.
        /// </summary>
        Version SbcVersion { get; }

        /// <summary>
        /// Gets USB data folder.
        /// </summary>
        string UsbDataFolder { get; }

        /// <summary>
        /// Gets the path to the device local user config folder.
        /// </summary>
        string UserConfigFolder { get; }

        /// <summary>
        /// Gets the path to the firmware folder.
        /// </summary>
        string UserFirmwareFolder { get; }

        /// <summary>
        /// Gets the path to the device local user licensing folder.
        /// </summary>
        string UserLicensingFolder { get; }

        /// <summary>
        /// Gets the path to the device local user machine config folder.
        /// </summary>
        string UserMachineConfigFolder { get; }

        /// <summary>
        /// Gets the path to the device local temp folder.
        /// </summary>
        string UserTempFolder { get; }

        /// <summary>
        /// Gets Windows version.
        /// </summary>
        Version WinImageVersion { get; }

        /// <summary>
        /// Gets the lookup tables folder.
        /// </summary>
        string LookupTablesFolder { get; }

        /// <summary>
        /// Gets the usb lookup tables folder.
        /// </summary>
        string UsbLookupTablesFolder { get; }
    }
}
