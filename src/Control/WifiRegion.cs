/*
 * Eight Wifi regions whose implicit values match their name suffixes, zero through seven.
 */
namespace Alrinor.Scanning.Control
{
    public enum WifiRegion
    {
        Wifi_Region_0,
        Wifi_Region_1,
        Wifi_Region_2,
        Wifi_Region_3,
        Wifi_Region_4,
        Wifi_Region_5,
        Wifi_Region_6,
        Wifi_Region_7
    }
}
