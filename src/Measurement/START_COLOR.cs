/*
 * Start color codes in which GREENR aliases GREEN at 1 and GREENB aliases GREEN2 at 3.
 */
namespace Alrinor.Scanning.Measurement
{
    public enum START_COLOR
    {
        RED = 0,
        GREEN = 1,
        GREENR = 1,
        BLUE = 2,
        GREEN2 = 3,
        GREENB = 3
    }
}
