/*
 * Sends images through OpenJpeg, JpegXRCodec and ImageUtils.RawToBmp, building each input in the
 * test and comparing the output pixel by pixel. The JPEG 2000 test checks a lossless round trip
 * and the planar layout that J2kToRgb returns. The JPEG XR test checks the 16-bit and 8-bit
 * decodes against tolerances and reads the encoded file back. The mosaic test checks demosaiced
 * colours away from the edge between two colour blocks.
 */
using System;
using System.IO;
using Alrinor.Scanning.Algorithm;
using Alrinor.Scanning.Measurement;
using Xunit;

namespace Alrinor.Scanning.Tests
{
    /// <summary>
    /// The jobs that run through the native stand-ins of stubs/native.
    /// </summary>
    public class NativeCodecTests
    {
        [Fact]
        public void Jpeg2000RoundTripIsLosslessAndRefusesOtherBytes()
        {
            // 5 pixels a row, so the bitmap rows carry padding
            var image = new BitmapImage(5, 3);
            // Pixel (x, y) is (50x, 100y, 20x + 7y).
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 5; x++)
                    image.DrawPixel(x, y, (byte)(x * 50), (byte)(y * 100), (byte)(x * 20 + y * 7));

            var j2k = OpenJpeg.BitMapToJ2K(image);
            var back = OpenJpeg.J2KToBitMap(j2k);
            byte[] rgb = null;
            int width, height, bpp;
            // rgb starts as null and is filled by J2kToRgb, with the range covering the whole
            // codestream.
            OpenJpeg.J2kToRgb(j2k, 0, j2k.Length, ref rgb, out width, out height, out bpp);

            Assert.Equal(new[] { 5, 3, 24 }, new[] { width, height, bpp });
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 5; x++)
                {
                    byte r, g, b, r2, g2, b2;
                    // Each plane holds 15 bytes, so pixel (2, 1) has red at index 7, green at 22
                    // and blue at 37.
                    image.GetPixel(x, y, out r, out g, out b);
                    back.GetPixel(x, y, out r2, out g2, out b2);
                    Assert.Equal(new[] { r, g, b }, new[] { r2, g2, b2 });
                    // planar: every red first, then every green, then every blue
                    Assert.Equal(new[] { r, g, b }, new[] { rgb[y * 5 + x], rgb[15 + y * 5 + x], rgb[30 + y * 5 + x] });
                }
            // A short buffer that is not a decodable codestream is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => OpenJpeg.J2KToBitMap(new byte[] { 0xFF, 0x4F, 1, 2, 3, 4, 5, 6 }));
        }

        [Fact]
        public void JpegXRRoundTripGivesBackTheTextureWithinTheQuality()
        {
            const int w = 24, h = 16;
            var texture = new Texture(Texture.Format.R16G16B16, w, h);
            for (int i = 0; i < w * h * 3; i++)
            {
                // a smooth 14-bit gradient per channel
                var v = (ushort)((i / 3 % w) * 400 + (i / 3 / w) * 100 + (i % 3) * 2000);
                // Values are stored as little-endian 16-bit words; the largest is 23·400 + 15·100
                // + 2·2000 = 14700, which fits in 14 bits.
                texture.PixelStorage[2 * i] = (byte)v;
                texture.PixelStorage[2 * i + 1] = (byte)(v >> 8);
            }
            var codec = JpegXRCodec.GetInstance();
            var output = new byte[100000];
            int n;
            codec.EncodeThreadSafe(texture, output, out n);
            var jxr = new byte[n];
            Array.Copy(output, jxr, n);

            // true gives the 16-bit texture, and false gives 8-bit BGR with 3 bytes per pixel.
            var hdr = codec.DecodeThreadSafe(jxr, true);
            var bgr = codec.DecodeThreadSafe(jxr, false);

            Assert.Equal(new[] { w, h }, new[] { hdr.Width, hdr.Height });
            var expectedBgr = JpegXRCodec.Convert48bRgbTo24bBgr(texture.PixelStorage);
            Assert.Equal(w * h * 3, bgr.PixelStorage.Length);
            for (int i = 0; i < w * h * 3; i++)
            {
                // 164 is about 1 % of 16384.
                int v = BitConverter.ToUInt16(texture.PixelStorage, 2 * i);
                // quality 0.6 keeps each value within 1 % of the 14-bit range
                Assert.InRange(BitConverter.ToUInt16(hdr.PixelStorage, 2 * i), v - 164, v + 164);
                // The 8-bit decode is compared with the original run through
                // Convert48bRgbTo24bBgr, within 3 levels.
                Assert.InRange(bgr.PixelStorage[i], expectedBgr[i] - 3, expectedBgr[i] + 3);
            }

            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, jxr);
                // Reading the file back must give exactly the bytes of the 16-bit decode.
                Assert.Equal(hdr.PixelStorage, JpegXRCodec.ReadImage(path, w, h, 6));
            }
            finally
            {
                // Runs even when an assertion fails, so no temp file is left behind.
                File.Delete(path);
            }
        }

        [Fact]
        public void RawToBmpDemosaicsTheColoursOfTheBayerMosaic()
        {
            // RGGB (or GRBG) from the top left; left half orange (200, 100, 50), right half teal (20, 150, 220)
            const int w = 8, h = 4;
            var left = new byte[] { 200, 100, 100, 50 };
            var right = new byte[] { 20, 150, 150, 220 };
            foreach (var start in new[] { START_COLOR.RED, START_COLOR.GREENR })
            {
                var raw = new byte[w * h];
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        raw[y * w + x] = (x < w / 2 ? left : right)[(y % 2) * 2 + (x + (int)start) % 2];

                var bmp = new BitmapImage(ImageUtils.RawToBmp(raw, w, h, start));

                Assert.Equal(new[] { w, h }, new[] { bmp.Width, bmp.Height });
                for (int y = 0; y < h; y++)
                    foreach (var x in new[] { 0, 1, 2, 5, 6, 7 })
                    {
                        byte r, g, b;
                        bmp.GetPixel(x, y, out r, out g, out b);
                        Assert.Equal(x < w / 2 ? new byte[] { 200, 100, 50 } : new byte[] { 20, 150, 220 }, new[] { r, g, b });
                    }
            }
        }
    }
}
