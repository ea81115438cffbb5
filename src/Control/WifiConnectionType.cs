/*
 * Two Wifi connection kinds; AccessPoint is the default value zero.
 */
namespace Alrinor.Scanning.Control
{
    public enum WifiConnectionType
    {
        AccessPoint,
        AdHoc
    }
}
