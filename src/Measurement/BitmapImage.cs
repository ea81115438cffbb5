using System;

namespace Alrinor.Scanning.Measurement
{
    [System.Reflection.Obfuscation(Exclude=true,Feature="controlflow")]
    public class BitmapImage
    {
        readonly int _rowLenghtInBytes;

        #region Properties

        public int Height { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get; 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set; }
        public int Width { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set; }
        public byte[] BitmapArray { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get; [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set; }

        #endregion

        #region Static Methods

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static int CalculateRowSize(int width)
        {
            // Each row holds 3 bytes per pixel and is padded up to a multiple of 4. For width 5
            // that is 15 bytes, padded to 16.
            int rowSize = width * 3;
            int reminder = rowSize % 4;
            if (reminder != 0){
                rowSize += 4 - (rowSize % 4);
            }
            return rowSize;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static long CalculateImageSize(int width, int height)
        {
            long result = CalculateImageHeaderSize() + CalculateImageBodySize(width, height);
            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static long CalculateImageHeaderSize()
        {
            // 14 bytes of file header plus 40 bytes of info header.
            return ImageUtils.BitmapHeaderSize;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static long CalculateImageBodySize(int width, int height)
        {
            // Height may be negative in a header read from a file, so its absolute value is used.
            long result = BitmapImage.CalculateRowSize(width) * Math.Abs(height);
            return result;
        }

        #endregion

        #region Constructors

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public BitmapImage(byte[] bitmapArray)
        {
            // An array of 54 bytes or fewer cannot hold the headers plus any pixel data.
            if (bitmapArray.Length <= ImageUtils.BitmapHeaderSize)
            {
                throw new ArgumentException("The array does not contain a valid image");
            }
            else {
                BitmapArray = bitmapArray;

                // Width and height are read from the info header at file offsets 18 and 22, and
                // the array is used as it is, not copied.
                Width = BitConverter.ToInt32(bitmapArray, 18);
                Height = BitConverter.ToInt32(bitmapArray, 22);

                _rowLenghtInBytes = CalculateRowSize(Width);
            }
        }

        /// <summary>
        /// Height the total height of the image
        /// Width the total width of the image
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public BitmapImage(int width, int height)
        {
            Height = height;
            Width = width;

            _rowLenghtInBytes = CalculateRowSize(Width);
            var arraySize = CalculateImageSize(Width, Height);
            BitmapArray = new byte[arraySize];
            FillInHeaders();
        }

        #endregion

        #region Methods

        /// <summary>
        /// We must avoid copying the entire array again and again when playing with large images
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetAllocated(byte[] data)
        {
            // Data is copied in after the header, so it must be the body only and no longer than
            // BitmapArray minus 54 bytes.
            Array.Copy(data, 0, BitmapArray, (int)BitmapImage.CalculateImageHeaderSize(), data.Length);
        }

        public static int BytesPerPixel { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get { return 3; } }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void FillInHeaders()
        {
            var imageHeader = new byte[ImageUtils.BitmapFileHeader];
            var bitmapInfoHeader = new byte[ImageUtils.BitmapDibHeader];

            // This is the padded body size, not a single row length; a negative (top-down) height
            // counts its rows as well.
            int rowSize = _rowLenghtInBytes * Math.Abs(Height);

            ///Fill in BITMAPFILEHEADER
            //File type is always "BM"
            Array.Copy(new byte[] {(byte) 'B', (byte) 'M'}, 0, imageHeader, 0, 2);
            //Size
            Array.Copy(BitConverter.GetBytes(imageHeader.Length + bitmapInfoHeader.Length + rowSize), 0, imageHeader, 2,
                       4);
            //Reserved (2 + 2)
            Array.Copy(new byte[] {0x20, 0x20, 0x20, 0x20}, 0, imageHeader, 6, 4);
            //Offset. The headers will always be 54 bytes
            Array.Copy(BitConverter.GetBytes(imageHeader.Length + bitmapInfoHeader.Length), 0, imageHeader, 10, 4);
            //Copy to the main buffer
            Array.Copy(imageHeader, 0, BitmapArray, 0, imageHeader.Length);

            ///Fill in BITMAPINFOHEADER
            //Length of the header, will always be 40 bytes
            Array.Copy(BitConverter.GetBytes(bitmapInfoHeader.Length), 0, bitmapInfoHeader, 0, 4);
            Array.Copy(BitConverter.GetBytes(Width), 0, bitmapInfoHeader, 4, 4);
            // A positive height marks a bottom-up bitmap, and the pixel methods rely on that.
            Array.Copy(BitConverter.GetBytes(Height), 0, bitmapInfoHeader, 8, 4);
            //No. of planes
            Array.Copy(new byte[] {0x01, 0x00}, 0, bitmapInfoHeader, 12, 2);
            //No. of bits per pixel
            Array.Copy(new byte[] {0x18, 0x00}, 0, bitmapInfoHeader, 14, 2);
            //Compression method. 0 represents no compression
            Array.Copy(BitConverter.GetBytes(0), 0, bitmapInfoHeader, 16, 4);
            ///The size of the image
            Array.Copy(BitConverter.GetBytes(rowSize), 0, bitmapInfoHeader, 20, 4);
            ///The next two params are not really important. They specify the number of pixels horizontally
            //and vertically per meter device dependent
            Array.Copy(BitConverter.GetBytes(0), 0, bitmapInfoHeader, 24, 4);
            Array.Copy(BitConverter.GetBytes(0), 0, bitmapInfoHeader, 28, 4);
            ///These two params specify the number of colors used in the bitmap, and the number of important colors
            ///respecitvely.These are not really important
            Array.Copy(BitConverter.GetBytes(0), 0, bitmapInfoHeader, 32, 4);
            Array.Copy(BitConverter.GetBytes(0), 0, bitmapInfoHeader, 36, 4);
            ///Copy to main buffer
            Array.Copy(bitmapInfoHeader, 0, BitmapArray, imageHeader.Length, bitmapInfoHeader.Length);
        }

        /// <summary>
        /// Assuming the image stored is a true color image, the values are 
        /// ordered as blue,green and red. We can denote this as bgr
        /// </summary> 
        /// <see>
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/dd183376%28v=vs.85%29.aspx
        /// </see>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DrawPixel(int column, int row, byte red, byte green, byte blue)
        {
            DrawPixel(GetPixelOffset(column, row), red, green, blue);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetPixel(int column, int row, out byte red, out byte green, out byte blue)
        {
            GetPixel(GetPixelOffset(column, row), out red, out green, out blue);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int GetPixelOffset(int column, int row)
        {
            int headerSize = ImageUtils.BitmapHeaderSize;

            // The result points at the blue byte of the pixel; the offset-based DrawPixel and
            // GetPixel expect this. Rows are stored bottom-up, so row 0 is the last stored row
            // (with Height 10, row 0 maps to stored row 9), unless a negative Height stores them
            // top-down.
            int imageRow = Height < 0 ? row : Height - row - 1;

            int linearOffset = headerSize + (imageRow * _rowLenghtInBytes) + (column * 3);

            return linearOffset;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DrawPixel(int imagePixelOffset, byte red, byte green, byte blue)
        {
            BitmapArray[imagePixelOffset] = blue;
            BitmapArray[imagePixelOffset + 1] = green;
            BitmapArray[imagePixelOffset + 2] = red;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetPixel(int imagePixelOffset, out byte red, out byte green, out byte blue)
        {
            blue = BitmapArray[imagePixelOffset];
            green = BitmapArray[imagePixelOffset + 1];
            red = BitmapArray[imagePixelOffset + 2];
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public BitmapImage Rescale(int width, int height)
        {
            // A negative (top-down) source height gives the new image a negative height too, so
            // both store their rows in the same order.
            var image = Height < 0
                            ? new BitmapImage(width, -height)
                            : new BitmapImage(width, height);


            var srcArray = BitmapArray;
            var dstArray = image.BitmapArray;

            var srcStride = this._rowLenghtInBytes;
            var dstStride = image._rowLenghtInBytes;

            var widthRatio = Width / (double)width;
            // The absolute value keeps the ratio positive when the source height is negative.
            var heightRatio = Math.Abs(Height / (double)height);

            var columnOffsets = new int[width];

            for (int j = 0; j < width; j++)
            {
                // Nearest-neighbour columns: the source pixel index is truncated before it
                // becomes a byte offset, so the offset always starts at a whole pixel.
                columnOffsets[j] = 3 * (int)(j * widthRatio);
            }

            int headerSize = (int)BitmapImage.CalculateImageHeaderSize();

            int dstOffset = headerSize;
            for (int i = 0; i < height; i++)     //each row
            {
                // Nearest-neighbour rows: destination row i takes source row floor(i*heightRatio).
                // The destination offset moves down by stride, and both images share the same
                // row order.
                int srcOffset = headerSize + (int)(heightRatio * i) * srcStride;
                int dstPixelOffset = dstOffset;
                for (int j = 0; j < width; j++)   //each col
                {
                    int srcPixelOffset = srcOffset + columnOffsets[j];

                    dstArray[dstPixelOffset] = srcArray[srcPixelOffset];
                    dstArray[dstPixelOffset + 1] = srcArray[srcPixelOffset + 1];
                    dstArray[dstPixelOffset + 2] = srcArray[srcPixelOffset + 2];

                    dstPixelOffset += 3;
                }
                dstOffset += dstStride;
            }

            return image;
        }
        #endregion
    }
}
