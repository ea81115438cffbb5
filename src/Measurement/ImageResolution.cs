/*
 * Square image sizes whose enum value equals the edge length in pixels.
 */
namespace Alrinor.Scanning.Measurement
{
    public enum ImageResolution
    {
        Res1920_1920 = 1920,
        Res960_960 = 960,
        Res640_640 = 640,
    }
}
