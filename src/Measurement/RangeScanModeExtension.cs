/*
 * Extension methods on RangeScanMode that classify the four modes and give each one's resolution
 * limits. Speed and Range form one group and MediumRange and LongRange the other. Any other value
 * makes each method throw ArgumentOutOfRangeException naming rangeScanMode.
 */
using System;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement
{
    public static class RangeScanModeExtension
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsExtendedMode(this RangeScanMode rangeScanMode)
        {
            // Only the two longer-range modes count as extended.
            switch (rangeScanMode)
            {
                case RangeScanMode.Speed:
                case RangeScanMode.Range:
                    return false;

                case RangeScanMode.MediumRange:
                case RangeScanMode.LongRange:
                    return true;

                default:
                    throw new ArgumentOutOfRangeException("rangeScanMode");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetLowestResolution(this RangeScanMode rangeScanMode)
        {
            switch (rangeScanMode)
            {
                case RangeScanMode.Speed:
                case RangeScanMode.Range:
                    // The two non-extended modes share a fixed lowest resolution of 0.050, while
                    // the extended modes use the ScanSetting constant.
                    return 0.050;

                case RangeScanMode.MediumRange:
                case RangeScanMode.LongRange:
                    return ScanSetting.ExtendedRangeLowestResolution;

                default:
                    throw new ArgumentOutOfRangeException("rangeScanMode");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetHighestResolution(this RangeScanMode rangeScanMode)
        {
            switch (rangeScanMode)
            {
                case RangeScanMode.Speed:
                case RangeScanMode.Range:
                case RangeScanMode.MediumRange:
                    return ScanSetting.HighestResolution;

                // LongRange is the only mode whose highest resolution is the second-highest
                // setting instead of the highest.
                case RangeScanMode.LongRange:
                    return ScanSetting.SecondHighestResolution;

                default:
                    throw new ArgumentOutOfRangeException("rangeScanMode");
            }
        }
    }
}
