/*
 * Identifies a single power source by an explicit number, with Undefined at 0.
 */
namespace Alrinor.Scanning.Measurement
{
    public enum PowerSourceId
    {
        Undefined = 0,
        IntBat1 = 1,
        IntBat2 = 2,
        ExtSource = 3
    }
}
