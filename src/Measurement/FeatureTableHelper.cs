namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Builds the feature table of a scanner model. Only the family values the code reads are
    /// filled in: the P40 family (QualityCalulationsFactory.GetScanSettingsFamily) has the fiber
    /// laser and the range scan modes up to LongRange; every other type is treated like the P20
    /// family, Speed mode only. The speed limits match the quality tables with the rates of
    /// ScanParameterHelper.GetSamplingRate: the finest resolutions of the P40 tables run at about
    /// 3.1 Hz, those of the P20 table at about 6.2 Hz.
    /// </summary>
    public static class FeatureTableHelper
    {
        public static IFeatureTable Get(ScannerType scannerType)
        {
            bool p40Family = scannerType != ScannerType.ScanStationUnknown &&
                             QualityCalulationsFactory.GetScanSettingsFamily(scannerType) == ScanSettingsFamily.ScanSettingsFamilyP40;
            return new FeatureTable
            {
                ScannerType = scannerType,
                HasFiberLaser = p40Family,
                MaxRangeMode = p40Family ? RangeScanMode.LongRange : RangeScanMode.Speed,
                MinElevationSpeedInHz = p40Family ? 3.0 : 5.0,
                MaxAzmuthSpeedInMradSec = 300.0
            };
        }
    }
}
