/*
 * Like PowerSourceId, but adds IntBat1_2 for both batteries, which moves ExtSource to 4.
 */
namespace Alrinor.Scanning.Measurement
{
    public enum PowerSourceSelectedId
    {
        Undefined = 0,
        IntBat1 = 1,
        IntBat2 = 2,
        IntBat1_2 = 3,
        ExtSource = 4
    }
}
