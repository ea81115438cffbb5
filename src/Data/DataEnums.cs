/*
 * Enumerations used by scanning data for setup results, coordinate origins, project change
 * notices, field of view, white balance, links, scans, filters, storage, targets and traverse
 * state. Every member carries an explicit number, so reordering or inserting members keeps
 * existing values, which matters wherever these are stored or compared as integers.
 */
namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Because OK is 0, a field of this type that was never assigned reads as OK.
    /// </summary>
    public enum CalculateSetupResultState
    {
        OK = 0,
        MissingTarget = 1,
    }
    public enum CoordinateType
    {
        /// <summary>
        /// Apart from None, values start at 1000 and rise in steps of 10.
        /// </summary>
        None = 0,
        Imported = 1000,
        Manual = 1010,
        Measured = 1020,
        TraverseCalculated = 1030,
        SetupCalculated = 1040,
    }
    public enum DataChange
    {
        ProjectCreated = 0,
        ProjectRemoved = 1,
        ProjectModified = 2,
    }
    public enum FieldOfViewType
    {
        /// <summary>
        /// No member has value 1; casting 1 to this type gives an unnamed value that matches
        /// neither member.
        /// </summary>
        TargetAll = 0,
        Custom = 2,
    }
    public enum ImageWhiteBalance
    {
        Sunny = 0,
        Cloudy = 1,
        ColdLight = 2,
        WarmLight = 3,
        Custom = 4,
        None = 5,
    }
    public enum LinkType
    {
        Icp = 0,
        Manual = 1,
    }
    public enum LwpoType
    {
        Intensity = 0,
        Range = 1,
        Validity = 2,
    }
    public enum MixedPixelFilterSetting
    {
        Low = 0,
        Medium = 1,
        High = 2,
        BumpOffAmbiguityOff = 3,
        BumpOff = 4,
    }
    public enum PreSelectedSetup
    {
        StandardSetup = 0,
        SetAzimuth = 1,
        KnownBacksight = 2,
        CheckBacksight = 3,
        QuickOrientation = 4,
        ResectionPre = 5,
        AutoResection = 6,
    }
    public enum ScanMode
    {
        Saw = 0,
        SplitSaw = 1,
        Split = 2,
        Dome = 3,
        DomeReverse = 4,
        DomeSplit = 5,
        Fastest = 6,
        Profiler = 7,
    }
    public enum ScanStoreProtocol
    {
        Local = 0,
        NetTcp = 1,
        BinaryTcp = 2,
        NetTcpWithBinaryTcp = 3,
    }
    public enum StorageLocation
    {
        Scanner = 0,
        UsbMemoryStick = 1,
    }
    public enum StorageServiceError
    {
        NoError = 0,
        InvalidPort = 1,
        PortInUse = 2,
        InvalidPath = 3,
        PathInUse = 4,
        PortNotInUse = 5,
    }
    public enum TargetClass
    {
        System = 0,
        User = 1,
    }
    public enum TargetFitType
    {
        /// <summary>
        /// Values are sparse (0, 1, 2, 10, 100, 170, 181), so a plain range check cannot validate a
        /// cast integer, while Enum.IsDefined can.
        /// </summary>
        NoDef = 0,
        Hds3 = 1,
        Hds6 = 2,
        Sphere = 10,
        BlackWhite = 100,
        BlackWhite3 = 170,
        BlackWhite4 = 181,
    }
    public enum TargetScanResultState
    {
        /// <summary>
        /// OK is 0, so a default-initialized state reads as OK, not as NotExist.
        /// </summary>
        OK = 0,
        Bad = 1,
        NotExist = 2,
    }
    public enum ThumbnailType
    {
        Project = 0,
        Setup = 1,
        Tag = 2,
        Bundle = 3,
    }
    public enum TraverseState
    {
        Open = 0,
        Closed = 1,
        Adjusted = 2,
        Aborted = 3,
    }
}
