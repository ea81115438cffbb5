/*
 * Converts between JPEG 2000 codestreams and images through the native openjpeg-dotnet library,
 * passing a MarshalledImage by reference to each native call. Each conversion allocates the native
 * input buffer, copies data into it, runs the native decode or encode, checks the result, copies
 * the output back and frees the native image with DotNetFree. The native side holds planar data,
 * one plane per component, while BitmapImage keeps interleaved blue-green-red pixels, so the
 * bitmap conversions reorder bytes pixel by pixel.
 */
using System;
using System.Runtime.InteropServices;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// The image exchanged with openjpeg-dotnet; the native struct has the same sequential layout.
    /// encoded holds length bytes of codestream, decoded the width*height*components planar bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MarshalledImage
    {
        public IntPtr encoded;
        public int length;
        public IntPtr decoded;
        public int width;
        public int height;
        public int components;
    }

    public class OpenJpeg
    {
        [DllImport("openjpeg-dotnet.dll", EntryPoint = "DotNetEncode", CallingConvention = CallingConvention.Cdecl)]
        static extern bool DotNetEncode(ref MarshalledImage d, bool toeoc);

        [DllImport("openjpeg-dotnet.dll", EntryPoint = "DotNetDecode", CallingConvention = CallingConvention.Cdecl)]
        static extern bool DotNetDecode(ref MarshalledImage d);

        [DllImport("openjpeg-dotnet.dll", EntryPoint = "DotNetDecodeWithInfo", CallingConvention = CallingConvention.Cdecl)]
        static extern bool DotNetDecodeWithInfo(ref MarshalledImage d);

        [DllImport("openjpeg-dotnet.dll", EntryPoint = "DotNetAllocEncoded", CallingConvention = CallingConvention.Cdecl)]
        static extern bool DotNetAllocEncoded(ref MarshalledImage d);

        [DllImport("openjpeg-dotnet.dll", EntryPoint = "DotNetAllocDecoded", CallingConvention = CallingConvention.Cdecl)]
        static extern bool DotNetAllocDecoded(ref MarshalledImage d);

        [DllImport("openjpeg-dotnet.dll", EntryPoint = "DotNetFree", CallingConvention = CallingConvention.Cdecl)]
        static extern void DotNetFree(ref MarshalledImage d);

        /// <summary>
        /// Rejects a failed or unusable decode before any caller reads the buffer. The native call
        /// must succeed and return positive dimensions and at least minComponents planes.
        /// width*height*components is computed in long so that a product too large for an int is
        /// caught instead of wrapping, because callers size arrays and index planes with int
        /// arithmetic. On rejection the native image is freed here before the throw.
        /// </summary>
        private static void EnsureDecoded(ref MarshalledImage enc, bool decoded, int minComponents)
        {
            if (!decoded || enc.decoded == IntPtr.Zero || enc.width <= 0 || enc.height <= 0 ||
                enc.components < minComponents ||
                (long)enc.width * enc.height * enc.components > int.MaxValue)
            {
                DotNetFree(ref enc);
                throw new ArgumentException("The data does not contain a valid JPEG 2000 image");
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void J2kToRgb(byte[] j2k, int offset, int tileSize, ref byte[] rgb, out int width, out int height, out int bpp)
        {
            // Decodes one tile of tileSize bytes, starting at offset in j2k, into raw planar
            // bytes. bpp counts 8 bits per component, so 3 components give 24.
            MarshalledImage enc = new MarshalledImage();

            enc.length = tileSize;
            DotNetAllocEncoded(ref enc);
            Marshal.Copy(j2k, offset, enc.encoded, tileSize);
            EnsureDecoded(ref enc, DotNetDecode(ref enc), 1);
            width = enc.width;
            height = enc.height;
            bpp = enc.components * 8;
            int size = enc.width * enc.height * enc.components;
            // The caller's buffer is reused when it is large enough, which avoids a new allocation
            // on every call. Bytes past size keep their old content, so only the first
            // width*height*components bytes are valid. For example, a 256 by 256 tile with 3
            // components needs 196608 bytes.
            if (rgb == null || rgb.Length < size)
            {
                rgb = new byte[size];
            }
            Marshal.Copy(enc.decoded, rgb, 0, size);
            DotNetFree(ref enc);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static unsafe BitmapImage J2KToBitMap(byte[] j2k)
        {
            MarshalledImage enc = new MarshalledImage { length = j2k.Length };
            DotNetAllocEncoded(ref enc);
            Marshal.Copy(j2k, 0, enc.encoded, enc.length);
            EnsureDecoded(ref enc, DotNetDecode(ref enc), 3);
            var image = new BitmapImage(enc.width, enc.height);
            // r is the length of one plane and b is the start of the third plane. With a 4 by 2
            // image r is 8, so pixel i reads red at i, green at 8+i and blue at 16+i. Any planes
            // after the third are ignored.
            var r = image.Width * image.Height;
            var b = 2 * r;
            unsafe
            {
                var ptr = (byte*)enc.decoded;
                int i = 0;
                for (int y = 0; y < image.Height; y++)          
                {
                    // GetPixelOffset maps each plane row y to its stored bitmap row, so the
                    // bottom-up storage order is handled there. The offset is recomputed for each
                    // row to skip the padding at the row end, and within a row it advances 3 bytes
                    // per pixel.
                    int offset = image.GetPixelOffset(0, y);
                    for (int x = 0; x < image.Width; x++)         
                    {
                        byte red = ptr[i];
                        byte green = ptr[r + i];
                        byte blue = ptr[b + i];

                        image.DrawPixel(offset, red, green, blue);
                        i++;
                        offset += 3;
                    }
                }
            }

            DotNetFree(ref enc);
            return image;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static unsafe byte[] BitMapToJ2K(BitmapImage image)
        {
            MarshalledImage enc = new MarshalledImage
                                      {
                                          length = (int) BitmapImage.CalculateImageBodySize(image.Width, image.Height),
                                          width = image.Width,
                                          height = image.Height,
                                          components = 3
                                      };
            DotNetAllocDecoded(ref enc);
            var r = image.Width * image.Height;
            var b = 2 * r;
            unsafe
            {
                var ptr = (byte*) enc.decoded;
                int i = 0;

                for (int y = 0; y < image.Height; y++)          
                {
                    // This loop mirrors the one in J2KToBitMap: each stored pixel is split back
                    // into the red, green and blue planes at the same plane index.
                    int offset = image.GetPixelOffset(0, y);
                    for (int x = 0; x < image.Width; x++)         
                    {
                        byte red, green, blue;
                        image.GetPixel(offset, out red, out green, out blue);
                        ptr[i] = red;
                        ptr[r + i] = green;
                        ptr[b + i] = blue;
                        i++;
                        offset += 3;
                    }
                }
            }

            // On success enc.length holds the encoded size after this call; on failure the native
            // image is freed before throwing.
            if (!DotNetEncode(ref enc, true))
            {
                DotNetFree(ref enc);
                throw new ArgumentException("The image could not be encoded as JPEG 2000");
            }

            var size = enc.length;
            var j2K = new byte[size];
            Marshal.Copy(enc.encoded, j2K, 0, size);

            // The native image is freed only after the codestream has been copied into the managed
            // array, because enc.encoded points into native memory that this call releases.
            DotNetFree(ref enc);

            return j2K;
        }
    }
}
