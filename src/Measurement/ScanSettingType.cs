/*
 * Kinds of scan setting; Standard is the default zero value.
 */
namespace Alrinor.Scanning.Measurement
{
    public enum ScanSettingType
    {
        Standard,
        Custom,
        Detail
    }
}
