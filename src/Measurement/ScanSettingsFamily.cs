/*
 * Two scan setting families, with ScanSettingsFamilyP20 as the default zero value.
 */
namespace Alrinor.Scanning.Measurement
{
    public enum ScanSettingsFamily
    {
        ScanSettingsFamilyP20,
        ScanSettingsFamilyP40,
    }
}
