/*
 * Temperature classes a lookup table is made for, plus AnyTemp.
 */
namespace Alrinor.Scanning.Measurement
{
    public enum LookupTableTemperature
    {
        LowTemp,
        CalTemp,
        HighTemp,
        AnyTemp
    }
}
