using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// utility routines for image conversion and manipulation
    /// </summary>
    public static class ImageUtils
    {
        public const int BitmapFileHeader = 14;
        public const int BitmapDibHeader = 40;
        public const int BitmapHeaderSize = 54; // total header size for 24 bit bitmap, palette would be extra

        public static byte[] IntensityMapRed;
        public static byte[] IntensityMapGreen;
        public static byte[] IntensityMapBlue;
        public static int[] IntensityMapAll;
        public static Dictionary<int, byte> IntensityMapAllLookup;

        public static byte[] CycloneIntensityMapRed;
        public static byte[] CycloneIntensityMapGreen;
        public static byte[] CycloneIntensityMapBlue;
        public static int[] CycloneIntensityMapAll;
        public static Dictionary<int, byte> CycloneIntensityMapAllLookup;

        static ImageUtils()
        {
            InitDefaultIntensityMap();

            InitCycloneIntensityMap();
        }

        /// <summary>
        /// Initialize IntensityMaps
        /// </summary>
        static void InitDefaultIntensityMap()
        {
            IntensityMapRed = new byte[256];
            IntensityMapGreen = new byte[256];
            IntensityMapBlue = new byte[256];
            IntensityMapAll = new int[256];

            // copied the default intensity map from CCU program. This map is in RGB
            IntensityMapAllLookup = new Dictionary<int, byte>();
            for (int i = 0; i < 256; i++)
            {
                if (i > 0 && i <= 32)
                {         //(128.255,0)
                    // Index 1 gives 131 and index 32 gives 255, so red ramps up over the first
                    // band. Index 0 falls through to black.
                    IntensityMapRed[i] = (byte)(i * 4 + 127);
                    IntensityMapGreen[i] = (byte)0;
                    IntensityMapBlue[i] = (byte)0;
                }
                else if (i >= 33 && i <= 96)
                {    //(255.255,0)
                    IntensityMapRed[i] = (byte)255;
                    // Index 33 gives 3 and index 96 gives 255.
                    IntensityMapGreen[i] = (byte)((i - 32) * 4 - 1);
                    IntensityMapBlue[i] = (byte)0;
                }
                else if (i >= 97 && i <= 160)
                {    //(255,0,255)
                    // Index 97 gives 252 and index 160 gives 256 - 256 = 0, so red fades out as
                    // blue fades in.
                    IntensityMapRed[i] = (byte)(256 - (i - 96) * 4);
                    IntensityMapGreen[i] = (byte)255;
                    IntensityMapBlue[i] = (byte)((i - 96) * 4 - 1);
                }
                else if (i >= 161 && i <= 224)
                {    // (0.255,255)
                    IntensityMapRed[i] = (byte)0;
                    // Index 161 gives 252 and index 224 gives 0.
                    IntensityMapGreen[i] = (byte)(255 - ((i - 160) * 4 - 1));
                    IntensityMapBlue[i] = (byte)255;
                }
                else if (i > 224)
                {
                    IntensityMapRed[i] = (byte)0;
                    IntensityMapGreen[i] = (byte)0;
                    // Index 225 gives 251 and index 255 gives 131.
                    IntensityMapBlue[i] = (byte)(255 - (i - 224) * 4);
                }
                else
                {
                    IntensityMapRed[i] = (byte)0;
                    IntensityMapGreen[i] = (byte)0;
                    IntensityMapBlue[i] = (byte)0;
                }

                // Packs red in the low byte, green in the middle and blue in the high byte. The
                // lookup conversion builds its key in the same order, so both must change
                // together.
                var key = IntensityMapRed[i] | IntensityMapGreen[i] << 8 | IntensityMapBlue[i] << 16;
                IntensityMapAll[i] = key;
                // Dictionary.Add throws on a duplicate key, so every colour produced by the map
                // must be distinct or the static constructor fails.
                IntensityMapAllLookup.Add(key, (byte)i);
            }
        }

        /// <summary>
        /// Initialize some reasonable color defaults
        /// The CCU is always showing NIR images with the same colors. Cyclone color is dependant on the actual setting of the intensity map.
        /// </summary>
        static void InitCycloneIntensityMap()
        {
            CycloneIntensityMapRed = new byte[256];
            CycloneIntensityMapGreen = new byte[256];
            CycloneIntensityMapBlue = new byte[256];
            CycloneIntensityMapAll = new int[256];

            // check d2d_interface::CalcHSVcolors for the color scheme used in real time images and the CCU
            // Cyclone color scheme. Note the difference in the HSV color algorithm shown below.
            CycloneIntensityMapAllLookup = new Dictionary<int, byte>();
            for (int j = 0; j < 256; j++)
            {
                // The hue runs from 0 up to about 0.664 (j = 255 gives 255 * 0.6666 / 256), which
                // covers red through green to blue and stops short of wrapping back to red.
                var color = getRgb(j * 0.6666f / 256, 1, 1);
                CycloneIntensityMapRed[j] = (byte)(255 * color[0]);
                CycloneIntensityMapGreen[j] = (byte)(255 * color[1]);
                CycloneIntensityMapBlue[j] = (byte)(255 * color[2]);

                var key = CycloneIntensityMapRed[j] | CycloneIntensityMapGreen[j] << 8 | CycloneIntensityMapBlue[j] << 16;
                CycloneIntensityMapAll[j] = key;
                // Add throws if two indices round to the same RGB triple, so the hue step must
                // keep the colours distinct.
                CycloneIntensityMapAllLookup.Add(key, (byte)j);
            }
        }

        /// <summary>
        /// Converts hsv to rgb
        /// </summary>
        /// <param name="h">Can be pushed beyond 1 as it is subject to % 6</param>
        static float[] getRgb(float h, float s, float b)
        {
            // For h in [0, 1), i is the sector 0..5 and f is the position inside that sector. For
            // example, h = 0.25 gives i = 1 and f = 0.5.
            int i = (int)Math.Floor(h * 6);
            float f = h * 6 - i;
            float p = b * (1 - s);
            float q = b * (1 - f * s);
            float t = b * (1 - (1 - f) * s);

            float r, g, bb;
            // A negative h makes i % 6 negative in C#, which reaches the default branch and
            // returns an empty array.
            switch (i % 6)
            {
                case 0:
                    r = b; g = t; bb = p;
                    break;
                case 1:
                    r = q; g = b; bb = p;
                    break;
                case 2:
                    r = p; g = b; bb = t;
                    break;
                case 3:
                    r = p; g = q; bb = b;
                    break;
                case 4:
                    r = t; g = p; bb = b;
                    break;
                case 5:
                    r = b; g = p; bb = q;
                    break;
                default:
                    return new float[0];
            }
            return new float[] { r, g, bb };
        }

        /// <summary>
        /// Writes the BMP file header and the DIB header into the buffer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void FillBmpHeader(byte[] buffer, int width, int height, int bpp = 24)
        {
            // Only whole-byte pixel sizes are accepted. The row padding below still assumes 3
            // bytes per pixel whatever bpp is.
            if (bpp % 8 != 0) { throw new ArgumentException("bpp"); }

            var bmp_file_header = new byte[BitmapFileHeader];
            var bmp_dib_header = new byte[BitmapDibHeader];

            // 3 bytes per pixel, and each line is 4byte (dword) alligned: check pad:
            int pad = width * 3;
            while (pad % 4 != 0) pad++; //never less than width

            // Height may be negative to mark a top-down image, so its absolute value is used for
            // the size.
            int bitmap_size = Math.Abs(pad * Math.Abs(height));

            Array.Copy(new byte[] { 0x42, 0x4d }, 0, bmp_file_header, 0, 2); //magic number for bmp ('BM')                                                           
            // The file size is the 54 header bytes plus the pixel data. For 640x480 that is 54 +
            // 1920 * 480 = 921654.
            Array.Copy(BitConverter.GetBytes(bmp_file_header.Length + bmp_dib_header.Length + bitmap_size), 0, bmp_file_header, 2, 4); //size
            Array.Copy(new byte[] { 0x20, 0x20, 0x20, 0x20 }, 0, bmp_file_header, 6, 4); //reserved 
            // Pixel data starts right after the two headers, at offset 54, because no palette is
            // written.
            Array.Copy(BitConverter.GetBytes(bmp_file_header.Length + bmp_dib_header.Length), 0, bmp_file_header, 10, 4);  //offset to start of data

            Array.Copy(BitConverter.GetBytes(bmp_dib_header.Length), 0, bmp_dib_header, 0, 4);//size of the header
            Array.Copy(BitConverter.GetBytes(width), 0, bmp_dib_header, 4, 4); //width
            // The signed height is written as given. A positive value means rows are stored
            // bottom-up.
            Array.Copy(BitConverter.GetBytes(height), 0, bmp_dib_header, 8, 4); //heigth
            Array.Copy(new byte[] { 0x01, 0x00 }, 0, bmp_dib_header, 12, 2); //planes
            Array.Copy(new byte[] { (byte)bpp, 0x00 }, 0, bmp_dib_header, 14, 2); //bits per pixel
            Array.Copy(BitConverter.GetBytes(0), 0, bmp_dib_header, 16, 4); //compression = BI_RGB (none)                                     
            Array.Copy(BitConverter.GetBytes(bitmap_size), 0, bmp_dib_header, 20, 4); //image size. only needs to be set for compressed data and can be 0 otherwise
            Array.Copy(BitConverter.GetBytes(0), 0, bmp_dib_header, 24, 4); //res
            Array.Copy(BitConverter.GetBytes(0), 0, bmp_dib_header, 28, 4); //res
            Array.Copy(BitConverter.GetBytes(0), 0, bmp_dib_header, 32, 4); //clrused
            Array.Copy(BitConverter.GetBytes(0), 0, bmp_dib_header, 36, 4); //clrsimportant 

            // The buffer must hold at least 54 bytes, or Array.Copy throws.
            Array.Copy(bmp_file_header, 0, buffer, 0, bmp_file_header.Length);
            Array.Copy(bmp_dib_header, 0, buffer, bmp_file_header.Length, bmp_dib_header.Length);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static byte[] CreateBitmap(int width, int height, int bpp = 24)
        {
            // 3 bytes per pixel, and each line is 4byte (dword) alligned: check pad:
            int pad = width * 3;
            while (pad % 4 != 0) pad++; //never less than width

            int bitmap_size = Math.Abs(pad * height);

            // BitmapHeaderSize equals BitmapFileHeader plus BitmapDibHeader, so the pixel area
            // starts right after what FillBmpHeader writes.
            var bitmap_array = new byte[BitmapHeaderSize + bitmap_size];
            FillBmpHeader(bitmap_array, width, height, bpp);

            return bitmap_array;
        }

        /// <summary>
        /// Converts an RGB byte array to a BMP raster.
        /// Note: image width must be a multiple of 4.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static byte[] RgbToBmp(byte[] rgbData, int width, int height, int bpp = 24, bool flipVertical = false)
        {
            // With a width that is a multiple of 4, rows need no padding (width * 3 is then a
            // multiple of 4). That lets the RGB data be copied as one contiguous block.
            if (width % 4 != 0) { throw new ArgumentException("width"); }

            var bitmap_array = CreateBitmap(width, height, bpp);
            // rgbData must hold at least width * height * 3 bytes, or Array.Copy throws.
            Array.Copy(rgbData, 0, bitmap_array, BitmapHeaderSize, width * height * 3);

            // The camshot images need to be flipped since they have a lower left start
            if (flipVertical)
            {
                FlipBmpVertical(bitmap_array, width, height);
            }
            return bitmap_array;
        }

        /// <summary>
        /// image has to be 640x480 (tilewidth 736)
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static byte[] RawToBmp(byte[] rawData, int width, int height, START_COLOR startColor = START_COLOR.RED)
        {
            var bitmap_array = CreateBitmap(width, height);
            RawToBmp(rawData, bitmap_array, width, height, startColor);
            return bitmap_array;
        }

        /// <summary>
        /// Takes a CCU bayered BRG image and converts it to the right color space for display on the GUI
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RawToBmp(byte[] rawData, byte[] bitmap_array, int width, int height, START_COLOR startColor = START_COLOR.RED)
        {
            if (width % 4 != 0) { throw new ArgumentException("width"); }

            CCU_ColorParms colorparms = new CCU_ColorParms();
            colorparms.CFAType = CFA.BAYER;
            colorparms.StartColor = startColor;
            colorparms.RedLuminance = 1;
            colorparms.GreenLuminance = 1;
            colorparms.BlueLuminance = 1;
            colorparms.Saturation = 0;
            colorparms.Brightness = 0;
            colorparms.Contrast = 1;

            // Both arrays are pinned so the garbage collector cannot move them while the native
            // call writes through the raw pointers. They are released in finally even if the call
            // throws.
            GCHandle rgbArrayHandle = GCHandle.Alloc(rawData, GCHandleType.Pinned);
            GCHandle constructedBmpHandle = GCHandle.Alloc(bitmap_array, GCHandleType.Pinned);
            try
            {
                CCUTIL.CCU_Colorize(
                                rgbArrayHandle.AddrOfPinnedObject(),
                                constructedBmpHandle.AddrOfPinnedObject() + BitmapHeaderSize,
                                8,
                                (ushort)width,
                                (ushort)height,
                                ref colorparms);
            }
            finally
            {
                rgbArrayHandle.Free();
                constructedBmpHandle.Free();
            }

            // The camshot images need to be flipped since they have a lower left start
            FlipBmpVertical(bitmap_array, width, height);
        }

        /// <summary>
        /// flips the upper half and the lower half of the image
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void FlipBmpVertical(byte[] bitmap_array, int width, int height)
        {
            // bitmap has 24bits per pixel
            var line = new byte[width * 3];
            var linesize = line.Length;

            // With an odd height, the middle row stays in place.
            for (int i = 0; i < height / 2; i++)
            {
                int offset = BitmapHeaderSize + i * linesize;
                // The mirror row is counted back from the end of the array. This assumes the array
                // holds exactly the header plus unpadded rows, which the width % 4 rule gives.
                int offset_end = bitmap_array.Length - (i + 1) * linesize;

                Array.Copy(bitmap_array, offset, line, 0, linesize);   // save line
                Array.Copy(bitmap_array, offset_end, bitmap_array, offset, linesize); // swap
                Array.Copy(line, 0, bitmap_array, offset_end, linesize);         // restore line
            }
        }

        /// <summary>
        /// Decompresses the four J2k tiles
        /// Merges them together to a full raw image
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static byte[] J2kToRaw(byte[] j2k, int[] tileSizes, out int width, out int height)
        {
            int w, h, comp;
            byte[] temp = null;

            // The tiles are stored back to back. Each decode starts at the sum of the sizes of the
            // earlier tiles, so tileSizes must contain four entries in this order.
            OpenJpeg.J2kToRgb(j2k, 0, tileSizes[0], ref temp, out w, out h, out comp); // GB

            // Each tile is one quarter of a 2x2 mosaic, so a 320x240 tile gives a 640x480 image.
            width = w * 2;
            height = h * 2;

            // This assumes all four tiles decode to the same size as the first.
            byte[] merged = new byte[temp.Length * 4];

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // The first tile fills even rows and even columns. y * width * 2 is the start
                    // of row 2y.
                    merged[y * width * 2 + x * 2] = temp[y * w + x];
                }
            }

            OpenJpeg.J2kToRgb(j2k, tileSizes[0], tileSizes[1], ref temp, out w, out h, out comp); // R

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // The second tile fills even rows and odd columns.
                    merged[y * width * 2 + x * 2 + 1] = temp[y * w + x];
                }
            }

            OpenJpeg.J2kToRgb(j2k, tileSizes[0] + tileSizes[1], tileSizes[2], ref temp, out w, out h, out comp); // RG

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // The third tile fills odd rows and even columns.
                    merged[(y * 2 + 1) * width + x * 2] = temp[y * w + x];
                }
            }

            OpenJpeg.J2kToRgb(j2k, tileSizes[0] + tileSizes[1] + tileSizes[2], tileSizes[3], ref temp, out w, out h, out comp); // G

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    // The fourth tile fills odd rows and odd columns.
                    merged[(y * 2 + 1) * width + x * 2 + 1] = temp[y * w + x];
                }
            }

            return merged;
        }

        /// <summary>
        /// Converts a J2k image into a Bmp Image
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static byte[] J2kToBmp(byte[] j2k, int[] tileSizes, START_COLOR startColor = START_COLOR.RED)
        {
            int width, height;
            var merged = J2kToRaw(j2k, tileSizes, out width, out height);
            var bitmap_array = RawToBmp(merged, width, height, startColor);

            return bitmap_array;
        }

        /// <summary>
        /// Returns the image width from the bitmap
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetImageWidth(byte[] bmpData)
        {
            if (bmpData == null || bmpData.Length < 22)
            {
                throw new IndexOutOfRangeException("GetImageWidth: " + (bmpData == null ? "bmpData is null" : string.Format("bmpData has to be at least 22 Bytes long but it is {0}", bmpData.Length)));
            }

            // Offset 18 is the 14-byte file header plus the 4-byte DIB size field.
            return BitConverter.ToInt32(bmpData, 18);
        }

        /// <summary>
        /// Returns the image height from the bitmap
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetImageHeigth(byte[] bmpData)
        {
            if (bmpData == null || bmpData.Length < 26)
            {
                throw new IndexOutOfRangeException("GetImageWidth: " + (bmpData == null ? "bmpData is null" : string.Format("bmpData has to be at least 26 Bytes long but it is {0}", bmpData.Length)));
            }

            // Offset 22 follows the width field. The value is signed.
            return BitConverter.ToInt32(bmpData, 22);
        }

        /// <summary>
        /// Returns a function that calculates the byte offset of a pixel (line, column) in the bitmap
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static Func<int, int, int> GetCalculatePosition(byte[] bmpData)
        {
            int imgright, imgheight, pad;

            imgright = GetImageWidth(bmpData);
            imgheight = GetImageHeigth(bmpData);

            // This is the padded row length in bytes. It is computed from the signed width, so it
            // assumes a positive width.
            pad = imgright * 3;

            while (pad % 4 != 0) pad++; //never less than imgright

            // a positive height means the image is stored vertically flipped.
            Func<int, int, int> func;
            if (imgheight > 0)
            {
                // Line 0 is the top row of the picture. In a bottom-up bitmap that row is stored
                // last, so the line index is mirrored.
                func = (line, col) => BitmapHeaderSize + (imgheight - line - 1) * pad + col * 3;
            }
            else
            {
                func = (line, col) => BitmapHeaderSize + line * pad + col * 3;
            }

            return func;
        }

        /// <summary>
        /// Inverts each color in the image
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void InvertBitmap(byte[] bmpData)
        {
            if (bmpData == null) return;

            int imgright = Math.Abs(GetImageWidth(bmpData));
            int imgheight = Math.Abs(GetImageHeigth(bmpData));

            int pad = imgright * 3;

            while (pad % 4 != 0) pad++; //never less than imgright

            // The padding bytes at the end of each row are skipped. Width 10 gives a stride of 32
            // and skips 2 bytes per row.
            int linediff = pad - imgright * 3;
            int i = BitmapHeaderSize;

            for (int y = 0; y < imgheight; y++)
            {
                for (int x = 0; x < imgright; x++)
                {
                    bmpData[i] = (byte)(255 - bmpData[i]);
                    bmpData[i + 1] = (byte)(255 - bmpData[i + 1]);
                    bmpData[i + 2] = (byte)(255 - bmpData[i + 2]);
                    i = i + 3;
                }
                i += linediff;
            }
        }

        /// <summary>
        /// Inverts each color in the given section of an bitmap
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void InvertRectangle(byte[] bmpData, int x, int y, int width, int height)
        {
            if (bmpData == null) return;

            var CalculatePosition = GetCalculatePosition(bmpData);

            for (int i = y; i < y + height; i++)
            {
                int tmpI = CalculatePosition(i, x);

                for (int j = x; j < x + width; j++)
                {
                    // An out-of-range pixel only logs and carries on, so a rectangle that reaches
                    // past the image still inverts the part inside it.
                    try
                    {
                        bmpData[tmpI] = (byte)(255 - bmpData[tmpI]);
                        bmpData[tmpI + 1] = (byte)(255 - bmpData[tmpI + 1]);
                        bmpData[tmpI + 2] = (byte)(255 - bmpData[tmpI + 2]);
                        tmpI = tmpI + 3;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a rectangle
        /// (x, y) is lower left coordinate
        /// -------
        /// | \   |  \ - Lines in this order
        /// |   \ |
        /// -------
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DrawRectangleBorder(byte[] bmpData, int x, int y, int width, int height, int lineWidth, System.Drawing.Color color)
        {
            if (bmpData == null) return;

            int imgright = Math.Abs(GetImageWidth(bmpData));

            // Ok, this is a bit ugly: the index into the image array alwaysfalls inside the rectangle, so we
            // need to draw our lines a little outside the given rectangle to make sure it doesn't automatically
            // cover part of the image
            // Nonetheless, the lines are not centered, but moved a little to the bottom left

            // Bottom line
            ColorRectangle(bmpData, x - lineWidth / 2, y - lineWidth / 2, width + lineWidth, lineWidth, color);

            // Top line
            ColorRectangle(bmpData, x - lineWidth / 2, y + height - lineWidth / 2, width + lineWidth, lineWidth, color);

            // Left Line
            if ((x - lineWidth / 2) >= 0)
            {
                ColorRectangle(bmpData, x - lineWidth / 2, y, lineWidth, height, color);
            }

            // Right line
            if ((x + width + lineWidth / 2) <= imgright)
            {
                ColorRectangle(bmpData, x + width - lineWidth / 2, y, lineWidth, height, color);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void ColorRectangle(byte[] bmpData, int x, int y, int width, int height, System.Drawing.Color color)
        {
            if (bmpData == null) return;

            var CalculatePosition = GetCalculatePosition(bmpData);

            int imgright = Math.Abs(GetImageWidth(bmpData));
            int imgheight = Math.Abs(GetImageHeigth(bmpData));

            // The rectangle is clipped to the image so the per-row position function is only
            // called for rows that exist.
            int firstRow = Math.Max(y, 0);
            int endRow = Math.Min(y + height, imgheight);

            int firstColumn = Math.Max(x, 0);
            int endColumn = Math.Min(x + width, imgright);

            for (int i = firstRow; i < endRow; i++)
            {
                int tmpI = CalculatePosition(i, firstColumn);

                for (int j = firstColumn; j < endColumn; j++)
                {
                    try
                    {
                        // Pixels are stored as blue, green, red.
                        bmpData[tmpI] = color.B;       // Blue
                        bmpData[tmpI + 1] = color.G;
                        bmpData[tmpI + 2] = color.R;
                        tmpI = tmpI + 3;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            }
        }

        /// <summary>
        /// Inverts each color in the given section of an bitmap
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void InvertCircle(byte[] bmpData, int x, int y, int radius)
        {
            if (bmpData == null) return;

            int imgright = Math.Abs(GetImageWidth(bmpData));
            int imgheight = Math.Abs(GetImageHeigth(bmpData));


            // CalculatePosition converts the coordinate from lower left corner to upper left corner,
            // which is the way the data is stored in the bitmap.
            var CalculatePosition = GetCalculatePosition(bmpData);

            // Only rows and columns from centre - radius up to centre + radius - 1 are visited,
            // and the strict < drops the rim. The circle is therefore slightly asymmetric.
            for (int j = y - radius; j < y + radius; j++)
                if (j >= 0 && j < imgheight)
                    for (int i = x - radius; i < x + radius; i++)
                        if (i >= 0 && i < imgright)
                            if ((j - y) * (j - y) + (i - x) * (i - x) < radius * radius)
                            {
                                var index = CalculatePosition(j, i);
                                bmpData[index] = (byte)(255 - bmpData[index]);
                                bmpData[index + 1] = (byte)(255 - bmpData[index + 1]);
                                bmpData[index + 2] = (byte)(255 - bmpData[index + 2]);
                                // The increment has no effect, because index is recomputed for
                                // every pixel.
                                index = index + 3;
                            }
        }

        /// <summary>
        /// Converts the pseudo colors of the default intensity map back to gray scale
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void PseudoColorsToScale(byte[] bmpData)
        {
            if (bmpData == null) return;

            int imgright = Math.Abs(GetImageWidth(bmpData));
            int imgheight = Math.Abs(GetImageHeigth(bmpData));

            int pad = imgright * 3;

            while (pad % 4 != 0) pad++; //never less than imgright

            int linediff = pad - imgright * 3;
            int i = BitmapHeaderSize;

            for (int y = 0; y < imgheight; y++)
            {
                for (int x = 0; x < imgright; x++)
                {
                    var blue = bmpData[i];      // BLUE
                    var green = bmpData[i + 1]; // GREEN
                    var red = bmpData[i + 2];   // RED

                    // This is a linear search over 256 entries per pixel, and the first match
                    // wins. Pixels whose colour is not in the map keep their original colour.
                    for (int j = 0; j < 256; j++)
                    {
                        if (blue == IntensityMapBlue[j]
                            && green == IntensityMapGreen[j]
                            && red == IntensityMapRed[j])
                        {
                            red = (byte)j;
                            green = (byte)j;
                            blue = (byte)j;
                            break;
                        }
                    }
                    bmpData[i] = blue;
                    bmpData[i + 1] = green;
                    bmpData[i + 2] = red;

                    i += 3;
                }
                i += linediff;
            }
        }

        /// <summary>
        /// Converts the pseudo colors of the given intensity map back to gray scale using a lookup table
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void PseudoColorsToScaleLookup(byte[] bmpData, Alrinor.Scanning.Data.IntensityColorMap intensityColorMap = Alrinor.Scanning.Data.IntensityColorMap.Default)
        {
            if ((null == bmpData) || (0 == bmpData.Length)) return;

            Dictionary<int, byte> lookup;
            // Any map value other than Cyclone falls back to the default table.
            switch (intensityColorMap)
            {
                case Alrinor.Scanning.Data.IntensityColorMap.Cyclone:
                    lookup = CycloneIntensityMapAllLookup;
                    break;
                default:
                    lookup = IntensityMapAllLookup;
                    break;
            }

            int imgright = Math.Abs(GetImageWidth(bmpData));
            int imgheight = Math.Abs(GetImageHeigth(bmpData));

            int pad = imgright * 3;

            while (pad % 4 != 0) pad++; //never less than imgright

            int linediff = pad - imgright * 3;
            int i = BitmapHeaderSize;

            for (int y = 0; y < imgheight; y++)
            {
                for (int x = 0; x < imgright; x++)
                {
                    var blue = bmpData[i];      // BLUE
                    var green = bmpData[i + 1]; // GREEN
                    var red = bmpData[i + 2];   // RED

                    // The key must be built with red low and blue high, matching how the lookup
                    // tables were filled.
                    int key = red | green << 8 | blue << 16;
                    byte value;
                    if (lookup.TryGetValue(key, out value))
                    {
                        red = value;
                        green = value;
                        blue = value;
                    }

                    bmpData[i] = blue;
                    bmpData[i + 1] = green;
                    bmpData[i + 2] = red;

                    i += 3;
                }
                i += linediff;
            }
        }

        /// <summary>
        /// Merges a bitmap image into another image with the specified width and height and specified offset into a new image
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static byte[] MergeImageInCanvas(byte[] bmpData, int left, int top, int canvasWidth, int canvasHeight, bool drawGrid = false, int vertSpacing = 0, int hzSpacing = 0)
        {
            if (bmpData == null) return null;

            int imgright = 0;
            int imgheight = 0;
            // An empty array means nothing was loaded. Reading the header would throw, so the size
            // stays 0.
            if (bmpData.Length > 0)
            {
                imgright = GetImageWidth(bmpData);
                imgheight = GetImageHeigth(bmpData);
            }

            // Where is zero in the image
            int left_image = left < 0 ? -left : 0;
            int left_canvas = left > 0 ? left : 0;

            int top_image = top < 0 ? -top : 0;
            int top_canvas = top > 0 ? top : 0;

            var canvas_array = CreateBitmap(canvasWidth, canvasHeight);

            // don't copy bmp, if user has not loaded any.
            if (bmpData.Length == 0)
            {
                return canvas_array;
            }

            var CalculatePositionImage = GetCalculatePosition(bmpData);
            var CalculatePositionCanvas = GetCalculatePosition(canvas_array);

            // draw a background grid if wanted
            if (drawGrid)
            {
                // The grid is drawn before the image is copied, so the image covers the grid
                // wherever they overlap.
                RenderRowGrid(canvas_array, vertSpacing);
                RenderColumnGrid(canvas_array, hzSpacing);
            }

            // Only the part of the image that lies inside the canvas is copied; a negative
            // (top-down) image height counts by its size.
            int copyWidth = Math.Min(canvasWidth - left_canvas, imgright - left_image);
            int copyHeight = Math.Min(canvasHeight - top_canvas, Math.Abs(imgheight) - top_image);

            for (int iLine = 0; iLine < copyHeight; iLine++)
            {
                // Both positions use the top-down line numbering from GetCalculatePosition,
                // whatever order the rows are stored in.
                int tmpIMG = CalculatePositionImage(iLine + top_image, left_image);
                int tmpCanvas = CalculatePositionCanvas(iLine + top_canvas, left_canvas);
                for (int iCopy = 0; iCopy < copyWidth; iCopy++)
                {
                    try
                    {
                        canvas_array[tmpCanvas] = bmpData[tmpIMG];     // B
                        canvas_array[tmpCanvas + 1] = bmpData[tmpIMG + 1]; // G
                        canvas_array[tmpCanvas + 2] = bmpData[tmpIMG + 2]; // R
                        tmpIMG += 3;
                        tmpCanvas += 3;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            }

            return canvas_array;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void RenderColumnGrid(byte[] canvas_array, int hzSpacing)
        {
            // A spacing of 0 or 1 is ignored. It would otherwise cover every pixel, or loop
            // forever at 0.
            if (hzSpacing <= 1) { return; }
            var CalculatePositionCanvas = GetCalculatePosition(canvas_array);
            int imgheight = GetImageHeigth(canvas_array);
            int imgright = GetImageWidth(canvas_array);

            for (int h = 0; h < imgheight; h++)
            {
                int tmpCanvas = CalculatePositionCanvas(h, 0);
                // Marks every hzSpacing-th column on each row, which draws vertical lines.
                for (int w = 0; w < imgright; w = w + hzSpacing)
                {
                    try
                    {
                        canvas_array[tmpCanvas] = ModifyColor(canvas_array[tmpCanvas]);
                        canvas_array[tmpCanvas + 1] = ModifyColor(canvas_array[tmpCanvas + 1]);
                        canvas_array[tmpCanvas + 2] = ModifyColor(canvas_array[tmpCanvas + 2]);

                        tmpCanvas += (3 * hzSpacing);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void RenderRowGrid(byte[] canvas_array, int vertSpacing)
        {
            if (vertSpacing <= 1) { return; }
            var CalculatePositionCanvas = GetCalculatePosition(canvas_array);
            int imgheight = GetImageHeigth(canvas_array);
            int imgright = GetImageWidth(canvas_array);

            // Every vertSpacing-th row is brightened along its full width, which draws horizontal
            // lines.
            for (int h = 0; h < imgheight; h = h + vertSpacing)
            {
                int tmpCanvas = CalculatePositionCanvas(h, 0);
                for (int w = 0; w < imgright; w++)
                {
                    try
                    {
                        canvas_array[tmpCanvas] = ModifyColor(canvas_array[tmpCanvas]);
                        canvas_array[tmpCanvas + 1] = ModifyColor(canvas_array[tmpCanvas + 1]);
                        canvas_array[tmpCanvas + 2] = ModifyColor(canvas_array[tmpCanvas + 2]);

                        tmpCanvas += 3;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                }
            }
        }

        /// <summary>
        /// Increase pixel value
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static byte ModifyColor(byte currentValue)
        {
            var newVal = currentValue + 80;
            // Brightness is clamped instead of wrapping, so 200 becomes 255, not 24.
            return (byte)(newVal < 256 ? newVal : 255);
        }

        /// <summary>
        /// Rotates and zooms the bitmap
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static byte[] RotateBitmap(byte[] bmpData, int imgWidth, int imgHeight, double angle, double zoom)
        {
            // Zoom is not checked. A zoom of 0 makes the source coordinates infinite.
            if ((null == bmpData) || (0 == imgWidth) || (0 == imgHeight)) return null;

            int imgright = Math.Abs(GetImageWidth(bmpData));
            int imgheight = Math.Abs(GetImageHeigth(bmpData));

            // This is the padded row length of the destination in bytes. For example, width 10
            // gives 32.
            int destImgRight = imgWidth * 3;
            int srcPad = imgright * 3;
            while (srcPad % 4 != 0) srcPad++; //never less than
            while (destImgRight % 4 != 0) destImgRight++; //never less than

            var rotatedBmp = CreateBitmap(imgWidth, imgHeight);

            // rotate
            var sine = Math.Sin(angle);
            // The angle is in radians.
            var cosine = Math.Cos(angle);

            for (int y = 0; y < imgHeight; y++)
            {
                for (int x = 0; x < imgWidth; x++)
                {
                    int newX = x - imgWidth / 2;
                    int newY = y - imgHeight / 2;

                    // This is an inverse mapping. Each destination pixel looks up its source
                    // pixel, so the result has no holes. Dividing by zoom magnifies when zoom > 1,
                    // so zoom 2 shows the centre half at double size.
                    int sourceX = (int)((cosine * newX - sine * newY) / zoom);
                    int sourceY = (int)((sine * newX + cosine * newY) / zoom);

                    // Rotation is about the centres of both images, so destination and source may
                    // have different sizes.
                    sourceX += imgright / 2;
                    sourceY += imgheight / 2;

                    // Destination pixels that map outside the source are left at 0, which shows as
                    // black.
                    if (sourceX >= 0 && sourceX < imgright && sourceY >= 0 && sourceY < imgheight)
                    {
                        // Both positions index the stored rows directly, with no bottom-up
                        // mirroring.
                        int destPos = BitmapHeaderSize + (y * destImgRight + x * 3);
                        long srcPos = BitmapHeaderSize + (sourceY * srcPad + sourceX * 3);

                        rotatedBmp[destPos] = bmpData[srcPos];       // Blue
                        rotatedBmp[destPos + 1] = bmpData[srcPos + 1];   // Green
                        rotatedBmp[destPos + 2] = bmpData[srcPos + 2];   // Red
                    }
                }
            }

            return rotatedBmp;
        }
    }
}
