namespace Alrinor.Scanning
{
    /// <summary>
    /// Interface to access USB storage on  scanning device by the view application.
    /// </summary>
    public interface IViewEnvironment
    {
        /// <summary>
        /// Gets the USB data folder.
        /// </summary>
        string UsbDataFolder { get; }

        /// <summary>
        /// Gets the USB firmware folder.
        /// </summary>
        string UsbFirmwareFolder { get; }

        /// <summary>
        /// Gets the USB license folder.
        /// </summary>
        string UsbLicenseFolder { get; }

        /// <summary>
        /// Gets the USB log folder.
        /// </summary>
        string UsbLogFolder { get; }

        /// <summary>
        /// Gets the USB system folder.
        /// </summary>
        string UsbSystemFolder { get; }

        /// <summary>
        /// Gets the USB transfer folder.
        /// </summary>
        /// <remarks>This folder is used to transfer folders from configured USB roots to connected computers.</remarks>
        string UsbTransfereFolder { get; }

        /// <summary>
        /// Gets the user config folder.
        /// </summary>
        string UserConfigFolder { get; }
    }
}
