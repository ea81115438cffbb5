using System;

namespace Alrinor.Scanning.Measurement.C10Format
{
    /// <summary>
    /// One bit per status; a point may carry several at once.
    /// </summary>
    [Flags]
    public enum ScanPointStatus
    {
        IgnorePoint = 1,
        ScanBegin = 2,
        ScanEnd = 4,
        LineBegin = 8,
        DirectionUp = 16,
        ScanError = 32,
        TiltValid = 64
    }
}
