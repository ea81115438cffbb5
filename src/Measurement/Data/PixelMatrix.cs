/*
 * Holds a two-dimensional image as one flat byte array whose length follows width, height and
 * pixel format. Resize sets all three and reallocates Data, and both constructors call it, so the
 * buffer is always sized for the current dimensions. Pixel sizes come from one format switch, and
 * offsets are row-major: row times Width plus column, scaled by the pixel size. The parameterless
 * constructor yields a 0 by 0 Undefined matrix with an empty array.
 */
namespace Alrinor.Scanning.Measurement.Data
{
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;

    public class PixelMatrix
    {
        private uint _width;
        private uint _height;
        private PixelFormat _format;
        private byte[] _data;

        /// <remarks/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PixelMatrix(): this(0, 0, PixelFormat.Undefined)
        {
        }

        /// <remarks/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PixelMatrix(uint width, uint height, PixelFormat format)
        {
            this.Resize(width, height, format);
        }

        /// <remarks/>
        public uint Width
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._width; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _width = value; }
        }

        /// <remarks/>
        public uint Height
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._height; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _height = value; }
        }

    /** <summary>pixel format (botom-up)</summary> */
    public PixelFormat Format
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _format; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _format = value; }
        }

    /** <remarks>
    Stored byte buffer, starting bottom-left, going left-right, bottom-up.
    Multi-byte values are always stored in little endian order with the least significan t byte first.
    </remarks> */
    public byte[] Data
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _data; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _data = value; }
        }

        /** <summary>byte-size for a single pixel</summary> */
        public uint PixelSizeInBytes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetPixelSizeInBytes(this.Format); }
        }

        /** <summary> bit-size for a single pixel</summary> */
        public uint PixelSizeInBits
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return GetPixelSizeInBits(this.Format); }
        }

        /// <remarks/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Resize(uint width, uint height, PixelFormat format)
        {
            this.Width = width;
            this.Height = height;
            this.Format = format;

            // The size is computed only after the properties are set, because it reads Width,
            // Height and Format.
            var size = this.CalculatePixelMatrixSizeInBytes();
            // A new zero-filled array replaces the old one, so resizing discards all earlier pixel
            // data.
            this.Data = new byte[size];
        }

        /// <remarks/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint CalculatePixelOffsetInBytes(uint column, uint row)
        {
            // The bit offset is divided by 8 and truncated. For example, RGB_U8 with Width 100 at
            // column 5, row 2 gives (200 + 5) * 24 / 8 = 615. For I_U1 the position inside the
            // byte is lost, and CalculatePixelOffsetInBits keeps it. The arithmetic stays in uint
            // and is not widened to long as in CalculatePixelMatrixSizeInBytes.
            return ((row*Width) +column)*GetPixelSizeInBits(Format)/8;
        }

        /// <remarks/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint CalculatePixelOffsetInBits(uint column, uint row)
        {
            return ((row*Width) +column)*GetPixelSizeInBits(Format);
        }

      /// <remarks/>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private uint GetPixelSizeInBytes(PixelFormat format)
        {
            // Integer division makes I_U1 report 0 bytes per pixel, so for sub-byte formats
            // callers must use the bit size.
            return GetPixelSizeInBits(format)/8;
        }

      /// <remarks/>
      [MethodImpl(MethodImplOptions.NoInlining)]
      [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private uint GetPixelSizeInBits(PixelFormat format)
        {
            switch (format)
            {
                case PixelFormat.RGBA_U8:
                case PixelFormat.ARGB_U8:
                    return 32;
                case PixelFormat.RGB_U8:
                    return 24;
                case PixelFormat.RGB_U16:
                    return 48;
                case PixelFormat.RGB_F32:
                    return 96;
                case PixelFormat.I_U1:
                    return 1;
                case PixelFormat.I_U8:
                    return 8;
                case PixelFormat.I_U16:
                    return 16;
                case PixelFormat.I_F32:
                    return 32;
                case PixelFormat.I_F64:
                    return 64;
                // Undefined and unlisted formats give 0 bits, which yields an empty Data array and
                // zero offsets.
                default:
                    return 0;
            }
        }

      /// <remarks/>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public int CalculatePixelMatrixSizeInBytes()
        {
            // The product is in long, since large matrices can exceed int range in bits; for example 4000 x
            // 4000 RGB_F32 is 1,536,000,000 bits.
            var matrixSizeInBits = (long)Width*Height*GetPixelSizeInBits(Format);
            // The low three bits are nonzero when the bit count is not a multiple of 8.
            var hasRemainingBit = !((matrixSizeInBits & 7) == 0);
            // Rounds up to whole bytes. For example, 3 x 3 I_U1 is 9 bits, which gives 1 + 1 = 2
            // bytes.
            var matrixSizeInBytes = (matrixSizeInBits >> 3) + (hasRemainingBit ? 1 : 0);
            return (int)matrixSizeInBytes;
        }
    }

}
