/*
 * Uses the same six faces and numbering as FaceId but stores each value in a single byte.
 */
namespace Alrinor.Scanning.Measurement.Decoders
{
    public enum PiCiFaceId : byte
    {
        PosY = 0,
        NegY,
        NegX,
        PosX,
        PosZ,
        NegZ,
    }
}
