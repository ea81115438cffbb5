/*
 * Names six faces, one per sign of each axis, numbered 0 to 5 starting at PosY.
 */
namespace Alrinor.Scanning.Measurement.Data
{
    public enum FaceId
    {
        PosY = 0,
        NegY,
        NegX,
        PosX,
        PosZ,
        NegZ,
    }
}
