namespace Alrinor.Scanning
{
    /// <summary>Scanner type.</summary>
    public enum ScannerType
    {
        /// <summary>Not defined scan station.</summary>
        ScanStationUnknown = 0,

        /// <summary>ScanStation P-Series.</summary>
        ScanStationPxx = 4,

        /// <summary>ScanStation P-Series.</summary>
        ScanStationP20 = 5,

        /// <summary>ScanStation P-Series.</summary>
        ScanStationP15 = 6,

        /// <summary>Profiler P-Series.</summary>
        ProfilerP01 = 9,

        /// <summary>ScanStation P-Series.</summary>
        ScanStationPx0 = 10,

        /// <summary>ScanStation P-Series.</summary>
        ScanStationP30 = 11,

        /// <summary>ScanStation P-Series.</summary>
        ScanStationP40 = 12,

        /// <summary>ScanStation P-Series.</summary>
        ScanStationP1x = 13,

        /// <summary>Scanstation/Geotronics P16.</summary>
        ScanStationP16 = 14,

        /// <summary>Profiler P-Series.</summary>
        ProfilerP02 = 15,

        /// <summary>ScanStation P-Series.</summary>
        ScanStationP50 = 16,

        /// <summary>HDS6000 phase scanner.</summary>
        HDS6000 = 17,
    }
}
