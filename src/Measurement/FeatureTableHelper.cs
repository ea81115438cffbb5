namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Builds the feature table of a scanner model. Only the family values the code reads are
    /// filled in: the P40 family (QualityCalulationsFactory.GetScanSettingsFamily) has the fiber
    /// laser; every other type is treated like the P20 family. The speed limits match the quality
    /// tables with the rates of ScanParameterHelper.GetSamplingRate: the finest resolutions of the
    /// P40 tables run at about 3.1 Hz, those of the P20 table at about 6.2 Hz.
    /// </summary>
    public static class FeatureTableHelper
    {
        public static IFeatureTable Get(ScannerType scannerType)
        {
            bool p40Family = scannerType != ScannerType.ScanStationUnknown &&
                             QualityCalulationsFactory.GetScanSettingsFamily(scannerType) == ScanSettingsFamily.ScanSettingsFamilyP40;
            return new FeatureTable
            {
                HasFiberLaser = p40Family,
                MinElevationSpeedInHz = p40Family ? 3.0 : 5.0,
                MaxAzmuthSpeedInMradSec = 300.0
            };
        }
    }
}
