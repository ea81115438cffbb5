/*
 * Unmanaged layouts for line filtering: one struct points at a line's per-point buffers, the other
 * at an array of line pointers with column bounds.
 */
namespace Alrinor.Scanning.Measurement
{
    internal unsafe struct FilterLineInterop
    {
        /// <summary>
        /// The garbage collector does not track these pointers, so each buffer must stay pinned or
        /// unmanaged while the struct is used.
        /// </summary>
        public float* Azimuth;
        public float* Elevation;
        public float* Range;
        public float* Intensity;
        public float* Noise;
        public float* RangeTmp;
        public short* Nbmp;
        public float* X;
        public float* Y;
        public float* Z;
        public float* Variance;
        public float* Nx;
        public float* Ny;
        public float* Nz;
        public float* Angle;
        public MixedPixelPointStatus* Status;
        public uint NumberOfElevations;
    }

    internal unsafe struct FilterLinesInterop
    {
        public FilterLineInterop** Lines;
        public int NbLines;
        public int ValidColMin;
        public int ValidColMax;
        public int HalfFilterSize;
        public int CurColNb;
        public int ColSize;
    }

    internal enum FilterSize
    {
        S1 = 1,
        S3 = 3,
        S5 = 5,
        S7 = 7,
    }
}
