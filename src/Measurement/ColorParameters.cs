/*
 * Colour processing settings as one struct, plus enums for the sensor filter layout and camera
 * choice.
 */
namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// A struct, so assigning it copies all eight fields.
    /// </summary>
    public struct CCU_ColorParms
    {
        public CFA CFAType;
        public START_COLOR StartColor;
        public double RedLuminance;
        public double GreenLuminance;
        public double BlueLuminance;
        public double Saturation;
        public double Brightness;
        public double Contrast;
    }

    public enum CFA
    {
        BAYER = 0,
        RGBDIAG = 1,
        RGBVERTICAL = 2,
        BAYER_GRGB = 3,
        BAYER_GBRG = 4,
    }

    public enum CameraType
    {
        InternalCamera = 0,
        ExternalCamera = 1,
    }
}
