/*
 * Distinguishes the two laser variants; P20 is the default zero value.
 */
namespace Alrinor.Scanning.Measurement
{
    public enum LaserType
    {
        P20,
        P25_FL
    }
}
