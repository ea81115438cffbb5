/*
 * Pixel layouts stored as uint; Undefined is 0, and the named formats count up from RGBA_U8 at 1.
 */
namespace Alrinor.Scanning.Measurement.Data
{
    public enum PixelFormat : uint
    {
        Undefined = 0,
        RGBA_U8 = 1,
        RGB_U8,
        RGB_U16,
        RGB_F32,
        I_U1,
        I_U8,
        I_U16,
        I_F32,
        I_F64,
        ARGB_U8,
    };
}
