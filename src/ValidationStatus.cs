namespace Alrinor.Scanning
{
    /// <summary>Bit in which validation error is stored.</summary>
    [System.Flags]
    public enum ValidationStatus
    {
        /// <summary>Scan settings are OK (valid).</summary>
        Valid = 0x01,

        /// <summary>Azimuth speed is too low.</summary>
        AzSpeedTooLow = 0x02,

        /// <summary>Azimuth speed is too high.</summary>
        AzSpeedTooHigh = 0x04,

        /// <summary>Elevation speed if too low.</summary>
        ElSpeedTooLow = 0x08,

        /// <summary>Elevation speed is too high for DataSize.</summary>
        WindowTooSmall = 0x10,

        /// <summary>Too many points in elevation.</summary>
        NumElTooBig = 0x20,

        /// <summary>Too many points in azimuth.</summary>
        NumAzTooBig = 0x40,

        /// <summary>Undefined distance.</summary>
        UndefinedDistance = 0x80,

        /// <summary>Detailed scan mode does not match with detailed scan resolution options.</summary>
        InconsistentScanMode = 0x100,

        /// <summary>Unknown sensor error.</summary>
        UnknownSensorError = 0x200,

        /// <summary>Activity is null.</summary>
        ActivityNull = 0x400,

        /// <summary>Activity status is running.</summary>
        ActivityStatusRunning = 0x800,

        /// <summary>Invalid quality type.</summary>
        UndefinedQualityType = 0x1000
    }
}
