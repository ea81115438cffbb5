using System;
using System.ComponentModel;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Scan-mode and measuring-rate lookups used by the ScanParameterValidator.
    /// </summary>
    public static class ScanParameterHelper
    {
        private static readonly P40QualityCalculations Modes = new P40QualityCalculations(null);

        /// <summary>
        /// The range scan mode a quality type belongs to (see P40QualityCalculations.QualityType2RangeScanMode).
        /// </summary>
        public static RangeScanMode GetRangeScanMode(QualityType qualityType)
        {
            return Modes.QualityType2RangeScanMode(qualityType);
        }

        /// <summary>
        /// Measuring rate in Hz along an elevation line: the pulse rate of the range scan mode
        /// (Speed 1 MHz, Range 500 kHz, MediumRange 250 kHz, LongRange 125 kHz) divided by the
        /// number of accumulations of the quality type (AccN_...; 1 for the special types).
        /// With these rates the finest resolution each quality table allows keeps the elevation
        /// speed at about 3.1 Hz or more.
        /// </summary>
        public static double GetSamplingRate(QualityType qualityType, RangeScanMode rangeScanMode)
        {
            double pulseRate;
            switch (rangeScanMode)
            {
                case RangeScanMode.Speed:
                    pulseRate = 1000000.0;
                    break;
                case RangeScanMode.Range:
                    pulseRate = 500000.0;
                    break;
                case RangeScanMode.MediumRange:
                    pulseRate = 250000.0;
                    break;
                case RangeScanMode.LongRange:
                    pulseRate = 125000.0;
                    break;
                default:
                    throw new InvalidEnumArgumentException("rangeScanMode");
            }

            string name = qualityType.ToString();
            int accumulations = name.StartsWith("Acc") ? int.Parse(name.Substring(3, name.IndexOf('_') - 3)) : 1;
            return pulseRate / accumulations;
        }
    }
}
