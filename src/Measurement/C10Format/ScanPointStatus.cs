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
        TiltValid = 64,
        /// <summary>Mask of the bits that make a point invalid; a valid point has none of them.</summary>
        Valid = IgnorePoint | ScanError,
        /// <summary>Front-scan lines run upward.</summary>
        FrontLine = DirectionUp
    }
}
