/*
 * Stores an image in one byte array laid out as PaddingBefore bytes, then pixel rows with no gap
 * between rows, then PaddingAfter bytes. The constructor fixes format, size and paddings and
 * allocates the array. GetPixel and SetPixel find a pixel's bytes from its coordinates, the width,
 * the bytes per pixel and the leading padding. They then read or write its channels in the byte
 * order the format names, with 16-bit values stored low byte first.
 */
using System;
using System.Diagnostics;

namespace Alrinor.Scanning
{
    public class Texture
    {
        /// <summary>
        /// Names list channels in their byte order within a pixel; the 16 variants use two bytes
        /// per channel, and the Y formats hold a single gray channel.
        /// </summary>
        public enum Format
        {
            R8G8B8,
            B8G8R8,
            R16G16B16,
            B16G16R16,
            Y8,
            Y16
        };

        /// <summary>
        /// The setter is public, so the array can be replaced; the derived size and every pixel
        /// offset assume it still matches the format, the dimensions and both paddings.
        /// </summary>
        public byte[] PixelStorage
        {
            [DebuggerStepThrough]
            get;
            [DebuggerStepThrough]
            set;
        }

        public Format PixelFormat
        {
            [DebuggerStepThrough]
            get;
            [DebuggerStepThrough]
            private set;
        }

        public int Width
        {
            [DebuggerStepThrough]
            get;
            [DebuggerStepThrough]
            private set;
        }

        public int Height
        {
            [DebuggerStepThrough]
            get;
            [DebuggerStepThrough]
            private set;
        }

        public int PaddingBefore
        {
            [DebuggerStepThrough]
            get;
            [DebuggerStepThrough]
            private set;
        }

        public int PaddingAfter
        {
            [DebuggerStepThrough]
            get;
            [DebuggerStepThrough]
            private set;
        }

        /// <summary>
        /// Example: a 4x2 Y16 texture with 8 bytes before and 4 after has a 28-byte array, giving
        /// 28 - 8 - 4 = 16.
        /// </summary>
        public int ImageDataSizeWithoutPaddings
        {
            [DebuggerStepThrough]
            get
            {
                return PixelStorage.Length - PaddingBefore - PaddingAfter;
            }
        }

        /// <summary>
        /// Counts color channels, not bytes: the 16-bit RGB formats still report 3, and their
        /// doubled width shows only in BytesPerPixel.
        /// </summary>
        public int Channels
        {
            [DebuggerStepThrough]
            get
            {
                switch (PixelFormat)
                {
                    case Format.R8G8B8:
                    case Format.B8G8R8:
                        return 3;

                    case Format.R16G16B16:
                    case Format.B16G16R16:
                        return 3; // 16 bits per color

                    case Format.Y8:
                    case Format.Y16:
                        return 1;

                    default:
                        throw new InvalidOperationException("Unsupported format");
                }
            }
        }

        /// <summary>
        /// Returns the same values as the private GetBytesPerPixel that the pixel accessors use.
        /// </summary>
        public int BytesPerPixel
        {
            [DebuggerStepThrough]
            get
            {
                switch (PixelFormat)
                {
                    case Format.R8G8B8:
                    case Format.B8G8R8:
                        return 3;

                    case Format.R16G16B16:
                    case Format.B16G16R16:
                        return 6;

                    case Format.Y8:
                        return 1;

                    case Format.Y16:
                        return 2;

                    default:
                        throw new InvalidOperationException("Unsupported format");
                }
            }
        }

        /// <summary>
        /// Creates an empty texture with specified format and dimensions.
        /// </summary>
        /// <param name="format">Pixel format.</param>
        /// <param name="width">Width in pixels.</param>
        /// <param name="height">Height in pixels.</param>
        [DebuggerStepThrough]
        public Texture(Format format, int width, int height, int paddingBefore = 0, int paddingAfter = 0)
        {
            PixelFormat   = format;
            Width         = width;
            Height        = height;
            PaddingBefore = paddingBefore;
            PaddingAfter  = paddingAfter;

            // Bytes per pixel times pixel count, in int arithmetic, so the product must stay
            // within int range; for example 4x2 R16G16B16 gives 4*2*3*2 = 48 bytes.
            int imageDataSize;
            switch (format)
            {
                case Format.Y8:
                    imageDataSize = width * height;
                    break;

                case Format.Y16:
                    imageDataSize = width * height * 2;
                    break;

                case Format.R8G8B8:
                case Format.B8G8R8:
                    imageDataSize = width * height * 3;
                    break;

                case Format.R16G16B16:
                case Format.B16G16R16:
                    imageDataSize = width * height * 3 * 2;
                    break;

                // Reached only by a Format value outside the six named members, such as a cast
                // integer; the constructor throws, so no texture with that format is created.
                default:
                    throw new ArgumentException("Unsupported format");
            }
            // Image bytes sit between the paddings, so the 48-byte example with paddingBefore 16
            // and paddingAfter 0 allocates 64 bytes.
            PixelStorage = new byte[paddingBefore + imageDataSize + paddingAfter];
        }

        /// <summary>
        /// Calculates number of bytes per pixel.
        /// </summary>
        [DebuggerStepThrough]
        private int GetBytesPerPixel()
        {
            switch (PixelFormat)
            {
                case Format.Y8:
                    return 1;

                case Format.Y16:
                    return 2;

                case Format.R8G8B8:
                case Format.B8G8R8:
                    return 3;

                case Format.R16G16B16:
                case Format.B16G16R16:
                    return 6;

                default:
                    throw new InvalidOperationException("Unknown format");
            }
        }

        /// <summary>
        /// Gets pixel at specified coordinates.
        /// </summary>
        /// <param name="x">Horizontal coordinate.</param>
        /// <param name="y">Vertical coordinate.</param>
        /// <param name="red">Red component of the color [0..level].</param>
        /// <param name="green">Green component of the color[0..level].</param>
        /// <param name="blue">Blue component of the color[0..level].</param>
        [DebuggerStepThrough]
        public void GetPixel(int x, int y, out int red, out int green, out int blue)
        {
            //find pixel offset in buffer
            int offset = ((y * Width + x) * GetBytesPerPixel()) + PaddingBefore;

            // Offset example: Y16, Width 4, PaddingBefore 10, x 2, y 1 gives (1*4+2)*2+10 = 22.
            // Rows are exactly Width pixels long and x is not checked against Width, so an x past
            // the row lands in the next row; only offsets beyond the array throw
            // IndexOutOfRangeException.
            switch (PixelFormat)
            {
                case Format.Y8:
                {
                    // Gray formats put the same value in all three outputs, so callers can read
                    // every format as RGB.
                    byte i = PixelStorage[offset + 0];
                    red = i;
                    green = i;
                    blue = i;
                }
                break;

                case Format.Y16:
                {
                    // Low byte first: bytes 0x34 then 0x12 read as 0x1234 = 4660, so values span
                    // 0..65535.
                    int i = PixelStorage[offset + 0] + (PixelStorage[offset + 1] << 8);
                    red = i;
                    green = i;
                    blue = i;
                }
                break;

                case Format.R8G8B8:
                {
                    red   = PixelStorage[offset + 0];
                    green = PixelStorage[offset + 1];
                    blue  = PixelStorage[offset + 2];
                }
                break;

                case Format.B8G8R8:
                {
                    // The same three bytes as R8G8B8 in reverse, so blue comes from the first
                    // byte.
                    blue  = PixelStorage[offset + 0];
                    green = PixelStorage[offset + 1];
                    red   = PixelStorage[offset + 2];
                }
                break;

                case Format.R16G16B16:
                {
                    // Each channel is a little-endian pair at offsets 0-1, 2-3 and 4-5.
                    red   = PixelStorage[offset + 0] + (PixelStorage[offset + 1] << 8);
                    green = PixelStorage[offset + 2] + (PixelStorage[offset + 3] << 8);
                    blue  = PixelStorage[offset + 4] + (PixelStorage[offset + 5] << 8);
                }
                break;

                case Format.B16G16R16:
                {
                    blue  = PixelStorage[offset + 0] + (PixelStorage[offset + 1] << 8);
                    green = PixelStorage[offset + 2] + (PixelStorage[offset + 3] << 8);
                    red   = PixelStorage[offset + 4] + (PixelStorage[offset + 5] << 8);
                }
                break;

                default:
                    throw new InvalidOperationException("Unknown format");
            }
        }

        /// <summary>
        /// Sets pixel at specified coordinates.
        /// </summary>
        /// <param name="x">Horizontal coordinate.</param>
        /// <param name="y">Vertical coordinate.</param>
        /// <param name="red">Red component of the color.</param>
        /// <param name="green">Green component of the color.</param>
        /// <param name="blue">Blue component of the color.</param>
        [DebuggerStepThrough]
        public void SetPixel(int x, int y, int red, int green, int blue)
        {
            // Same offset formula as GetPixel, so a value written here is read back from the same
            // bytes.
            int offset = ((y * Width + x) * GetBytesPerPixel()) + PaddingBefore;

            switch (PixelFormat)
            {
                case Format.Y8:
                {
                    // Gray formats store only red and ignore green and blue; the cast keeps the
                    // low 8 bits, so 300 is stored as 44.
                    PixelStorage[offset + 0] = (byte)red;
                }

                break;

                case Format.Y16:
                {
                    // Writes red low byte first to match the Y16 read; bits above 16 are dropped,
                    // so 70000 reads back as 4464.
                    PixelStorage[offset + 0] = (byte)(red & 0xff);
                    PixelStorage[offset + 1] = (byte)((red >> 8) & 0xff);
                }

                break;

                case Format.R8G8B8:
                {
                    PixelStorage[offset + 0] = (byte)red;
                    PixelStorage[offset + 1] = (byte)green;
                    PixelStorage[offset + 2] = (byte)blue;
                }
                break;

                case Format.B8G8R8:
                {
                    // Reverse of the R8G8B8 order, matching how GetPixel reads B8G8R8.
                    PixelStorage[offset + 0] = (byte)blue;
                    PixelStorage[offset + 1] = (byte)green;
                    PixelStorage[offset + 2] = (byte)red;
                }
                break;

                case Format.R16G16B16:
                {
                    // Post-increment walks offset through the six bytes; the last write does not
                    // advance because offset is not used again.
                    PixelStorage[offset++] = (byte)(red & 0xff);
                    PixelStorage[offset++] = (byte)((red >> 8) & 0xff);

                    PixelStorage[offset++] = (byte)(green & 0xff);
                    PixelStorage[offset++] = (byte)((green >> 8) & 0xff);

                    PixelStorage[offset++] = (byte)(blue & 0xff);
                    PixelStorage[offset] = (byte)((blue >> 8) & 0xff);
                }
                break;

                case Format.B16G16R16:
                {
                    // Same walk as R16G16B16, with blue first and red last.
                    PixelStorage[offset++] = (byte)(blue & 0xff);
                    PixelStorage[offset++] = (byte)((blue >> 8) & 0xff);

                    PixelStorage[offset++] = (byte)(green & 0xff);
                    PixelStorage[offset++] = (byte)((green >> 8) & 0xff);

                    PixelStorage[offset++] = (byte)(red & 0xff);
                    PixelStorage[offset] = (byte)((red >> 8) & 0xff);
                }
                break;

                default:
                    throw new InvalidOperationException("Unknown format");
            }
        }
    }
}
