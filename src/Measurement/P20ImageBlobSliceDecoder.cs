using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Takes a complete image and splits it into multiple sub-images.
    /// Is used to decode embedded image blob information within a dynamic-program-data-block of a tile.
    /// </summary>
    [Obfuscation(Feature = "controlflow", Exclude = true)]
    public class P20ImageBlobSliceDecoder : IImageBlobSliceDecoder, IBlobSliceDecoder, IDisposable
    {
        /// <summary>
        /// MemoryStream-Reference to blob slice stream
        /// </summary>
        private Stream pictureStream;

        /// <summary>
        /// kind of image blob
        /// </summary>
        private BinaryType binType;

        /// <summary>
        /// Construct image slices for a given stream and blob type.
        /// </summary>
        /// <param name="blobSliceStream">Stream with slice memory</param>
        /// <param name="binType">kind of image blob</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public P20ImageBlobSliceDecoder(Stream blobSliceStream, BinaryType binType)
        {
            // The decoder owns the stream from here on. It is disposed after the first decode, or
            // on Dispose, unless GetJPEGStream hands it back.
            pictureStream = blobSliceStream;
            this.binType = binType;
        }

        /// <summary>
        /// Decode to specific image data and convert to bitmap and return a pointer to it.  This version should be used by C++ programs.
        /// </summary>
        /// <param name="width">Width for scaling (height is auto calculated)</param>
        /// <param name="height">Height for scaling (width is autocalculated)</param>
        /// <returns>A pointer to a bitmap in a byte array format. Not animated.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Decode(int width, int height)
        {
            // Each decode consumes the stream, so a second call on the same instance fails inside
            // the try.
            try
            {
                switch (binType)
                {
                    case BinaryType.P20Image:
                        return DecodeBmp(width, height);

                    case BinaryType.P20ImageCompressed:
                    case BinaryType.ExtCamImage: // ExtCam always uses JPGPerformance.cs for decoding
                        return DecodeJpg(width, height);

                    case BinaryType.P20ImageHdrCompressed:
                        return DecodeJxr(width, height);
                }

                throw new InvalidDataException("Unknown binary type");
            }
            catch (Exception)
            {
            }
            // Every failure in the switch, including the unknown-type throw above and a used-up
            // stream, is swallowed and surfaces as this one InvalidDataException. Callers never
            // see the original exception type.
            throw new InvalidDataException("Invalid image blob slice");
        }

        /// <summary>
        /// Decode to specific image data and convert to bitmap.  Test applications use this.
        /// </summary>
        /// <returns>A bitmapImage type.  Not animated.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BitmapImage Decode()
        {
            try
            {
                switch (binType)
                {
                    case BinaryType.P20Image:
                        return DecodeBMP();

                    case BinaryType.P20ImageCompressed:
                    case BinaryType.ExtCamImage: // ExtCam always uses JPGPerformance.cs for decoding
                        return DecodeJPG();

                    case BinaryType.P20ImageHdrCompressed:
                        return DecodeJXR();
                }

                throw new InvalidDataException("Unknown binary type");
            }
            catch (Exception)
            {
            }
            // Same as Decode(int, int): all failures, including a too-small BitmapArray, end up as
            // this InvalidDataException.
            throw new InvalidDataException("Invalid image blob slice");
        }

        /// <summary>
        /// Generates a JPEG Stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream GetJPEGStream()
        {
            // Checked outside the try so that a used-up decoder throws instead of getting the 1x1
            // fallback.
            if (pictureStream == null)
            {
                throw new InvalidOperationException("Stream no longer available");
            }
            try
            {
                switch (binType)
                {
                    case BinaryType.P20Image:
                        {
                            System.Drawing.Bitmap bitmapImage = new Bitmap(pictureStream);

                            ImageCodecInfo myImageCodecInfo;
                            Encoder myEncoder;
                            myEncoder = Encoder.Quality;

                            ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                            myImageCodecInfo = encoders.Where(codec => codec.MimeType == "image/jpeg").FirstOrDefault();

                            EncoderParameters myEncoderParameters = new EncoderParameters();
                            // 100 is the highest JPEG quality setting (range 0 to 100).
                            myEncoderParameters.Param[0] = new EncoderParameter(myEncoder, 100L);
                            MemoryStream retStream = new MemoryStream(5 * 1024 * 1024); // Requires Memory
                            bitmapImage.Save(retStream, myImageCodecInfo, myEncoderParameters);
                            bitmapImage.Dispose();
                            // Length is held at the bytes actually written (capacity stays at the
                            // preallocated 5 MB). The stream is rewound so readers start at the
                            // first JPEG byte.
                            retStream.SetLength(retStream.Position);
                            retStream.Position = 0;
                            // Bitmap(Stream) keeps reading its source for its whole lifetime, so
                            // the source is disposed only after Save.
                            KillPictureStream();
                            return retStream;
                        }
                    case BinaryType.P20ImageCompressed:
                    case BinaryType.ExtCamImage:
                    case BinaryType.P20ImageHdrCompressed:
                        {
                            Stream save = pictureStream;
                            // Ownership passes to the caller. The field is cleared without
                            // disposing, so the returned stream stays open and the caller must
                            // dispose it. Later calls on this instance throw "Stream no longer
                            // available".
                            GiveUpPictureStreamOwnership();
                            return save;
                        }
                }
                throw new InvalidDataException("Unknown binary type");
            }
            catch (Exception)
            {
                // Any failure inside the try, including an unknown type, yields a 1x1 JPEG instead
                // of an exception. pictureStream is not released on this path.
                System.Drawing.Bitmap bitmapImage = new Bitmap(1, 1);

                ImageCodecInfo myImageCodecInfo;
                Encoder myEncoder;
                myEncoder = Encoder.Quality;

                ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                myImageCodecInfo = encoders.Where(codec => codec.MimeType == "image/jpeg").FirstOrDefault();

                EncoderParameters myEncoderParameters = new EncoderParameters();
                myEncoderParameters.Param[0] = new EncoderParameter(myEncoder, 100L);
                MemoryStream retStream = new MemoryStream(5 * 1024 * 1024); // Requires Memory
                bitmapImage.Save(retStream, myImageCodecInfo, myEncoderParameters);
                bitmapImage.Dispose();
                retStream.SetLength(retStream.Position);
                retStream.Position = 0;
                return retStream;
            }
        }

        /// <summary>
        /// Decode to BMP, scale to specified resolution, return it as byte stream
        /// </summary>
        /// <param name="width">Width for scaling (height is auto calculated)</param>
        /// <param name="height">Height for scaling (width is autocalculated)</param>
        /// <returns>A pointer to a bitmap in a byte array format. Not animated.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] DecodeBmp(int width, int height)
        {
            if (pictureStream == null)
            {
                throw new InvalidOperationException("Stream no longer available");
            }
            using (Bitmap bitmapImage = new Bitmap(pictureStream))
            {
                // Scales to exactly width by height; both values are used as given.
                Bitmap scaledBitmap = new Bitmap(bitmapImage, width, height);

                MemoryStream memoryStream = new MemoryStream();
                scaledBitmap.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                scaledBitmap.Dispose();
                // Released only after Save, since bitmapImage still reads from the stream until
                // then.
                KillPictureStream();
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Give up storage ownership to this decoder instance and draw it into a designated BitmapImage object and it returns
        /// </summary>
        /// <returns>A bitmapImage type.  Not animated.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private BitmapImage DecodeBMP()
        {
            if (pictureStream == null)
            {
                throw new InvalidOperationException("Stream no longer available");
            }

            byte[] bytes = null;

            // A seekable stream reports its length, so the byte array is sized exactly before
            // copying.
            if (pictureStream.CanSeek == true) // try to use most efficient way, when stream is seekable
            {
                if (pictureStream.Length != 0)
                {
                    bytes = new byte[pictureStream.Length];

                    using (MemoryStream memoryStream = new MemoryStream(bytes))
                    {
                        pictureStream.CopyTo(memoryStream);
                    }
                }
                else
                {
                    // For an empty stream the source is not released, so this instance can still
                    // be used.
                    return new BitmapImage(1, 1);
                }
            }
            else // stream does not support seek, therefore we use a copy Stream:
            {
                // The 15 MB initial capacity avoids repeated regrowth while copying. GetBuffer
                // hands out the internal array, which stays usable after the MemoryStream is
                // disposed.
                using (MemoryStream memoryStream = new MemoryStream(15 * 1024 * 1024)) // Requires Memory
                {
                    pictureStream.CopyTo(memoryStream);
                    if (memoryStream.Length != 0)
                    {
                        bytes = memoryStream.GetBuffer();
                    }
                    else
                    {
                        return new BitmapImage(1, 1);
                    }
                }
            }
            // The source is released only after the BitmapImage has been built, so a failing
            // constructor leaves it in place.
            BitmapImage ret = new BitmapImage(bytes);
            KillPictureStream();
            return ret;
        }

        /// <summary>
        /// Take in the JXR, decode, and then read out the bitmap and save it in BMP format and re-read through the BMP decoder
        /// Used for C++/C#
        /// </summary>
        /// <param name="width">Width for scaling (height is auto calculated)</param>
        /// <param name="height">Height for scaling (width is autocalculated)</param>
        /// <returns>A pointer to a bitmap in a byte array format. Not animated.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] DecodeJxr(int width, int height)
        {
            if (pictureStream == null)
            {
                throw new InvalidOperationException("Stream no longer available");
            }
            // A MemoryStream source is read in place without a copy; any other stream is copied
            // into a new MemoryStream first.
            MemoryStream memoryStream = pictureStream as MemoryStream;
            Texture jxrTexture = null;
            Bitmap bitmapImage = null;
            Bitmap scaledBitmap = null;
            MemoryStream bmpMemStream = new MemoryStream();
            if (memoryStream == null)
            {
                memoryStream = new MemoryStream();
                pictureStream.CopyTo(memoryStream);
            }
            try
            {
                Alrinor.Scanning.Algorithm.JpegXRCodec jxrcodec = Alrinor.Scanning.Algorithm.JpegXRCodec.GetInstance();

                // GetBuffer returns the internal array without copying.
                byte[] bytes = memoryStream.GetBuffer();

                const bool toHdr = false; // the 24-bit result

                jxrTexture = jxrcodec.DecodeThreadSafe(bytes, toHdr);

                // bgr24: each pixel is 3 bytes. The Bitmap pads its rows to four bytes, so the
                // rows are copied one at a time.
                bitmapImage = new Bitmap(jxrTexture.Width, jxrTexture.Height, PixelFormat.Format24bppRgb);
                BitmapData bitmapData = bitmapImage.LockBits(new Rectangle(0, 0, jxrTexture.Width, jxrTexture.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                try
                {
                    int rowLength = 3 * jxrTexture.Width;
                    for (int y = 0; y < jxrTexture.Height; y++)
                    {
                        Marshal.Copy(jxrTexture.PixelStorage, y * rowLength, IntPtr.Add(bitmapData.Scan0, y * bitmapData.Stride), rowLength);
                    }
                }
                finally
                {
                    bitmapImage.UnlockBits(bitmapData);
                }

                // We need to scale in another step
                scaledBitmap = new Bitmap(bitmapImage, width, height);

                // BMP output includes the file headers; ToArray copies only the written bytes.
                scaledBitmap.Save(bmpMemStream, System.Drawing.Imaging.ImageFormat.Bmp);
                return bmpMemStream.ToArray();
            }
            finally
            {
                // When the source was a MemoryStream, this disposes it. KillPictureStream then
                // disposes it again, which MemoryStream tolerates.
                memoryStream.Dispose();
                KillPictureStream();
                if (bitmapImage != null)
                {
                    bitmapImage.Dispose();
                }
                if (scaledBitmap != null)
                {
                    scaledBitmap.Dispose();
                }
                jxrTexture = null;
                bmpMemStream.Dispose();
                // Runs after every decode, on success and on failure alike.
                DebugHelper.PrintMemInfo(false);
                DebugHelper.GcAll(100);
            }
        }

        /// <summary>
        /// Convert From Jpeg XR to BMP Decoder
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private BitmapImage DecodeJXR()
        {
            if (pictureStream == null)
            {
                throw new InvalidOperationException("Stream no longer available");
            }
            MemoryStream memoryStream = pictureStream as MemoryStream;

            if (memoryStream == null)
            {
                memoryStream = new MemoryStream();
                pictureStream.CopyTo(memoryStream);
            }

            Alrinor.Scanning.Algorithm.JpegXRCodec jxrcodec = Alrinor.Scanning.Algorithm.JpegXRCodec.GetInstance();
            Texture jxrtexture;

            const bool toHdr = false; // the 24-bit result

            byte[] bytes = memoryStream.GetBuffer();

            jxrtexture = jxrcodec.DecodeThreadSafe(bytes, toHdr);

            // The negative height is required here to keep the image from being flipped.
            BitmapImage ret = new BitmapImage(jxrtexture.Width, -jxrtexture.Height);
            ret.SetAllocated(jxrtexture.PixelStorage);

            KillPictureStream();

            return ret;
        }

        /// <summary>
        /// Decode and then scale jpg
        /// </summary>
        /// <param name="width">Width for scaling (height is auto calculated)</param>
        /// <param name="height">Height for scaling (width is autocalculated)</param>
        /// <returns>A pointer to a bitmap in a byte array format. Not animated.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] DecodeJpg(int width, int height)
        {
            if (pictureStream == null)
            {
                throw new InvalidOperationException("Stream no longer available");
            }
            Bitmap scaledBmp = null;
            try
            {
                using (Bitmap decodedBitmapFromImage = new Bitmap(pictureStream))
                {
                    // When the requested box and the decoded image differ in orientation, the
                    // image is scaled to height by width and then rotated 270 degrees, so the
                    // result is still width by height. Example: a request of 800x600 for a
                    // 3000x4000 image scales to 600x800 and rotates to 800x600. Square requests or
                    // square images never rotate.
                    if ((width > height && decodedBitmapFromImage.Width < decodedBitmapFromImage.Height) || (width < height && decodedBitmapFromImage.Width > decodedBitmapFromImage.Height))
                    {
                        scaledBmp = new Bitmap(decodedBitmapFromImage, height, width);
                        scaledBmp.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
                    }
                    else
                    {
                        // Same orientation: plain scale to exactly width by height.
                        scaledBmp = new Bitmap(decodedBitmapFromImage, width, height);
                    }
                }

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    scaledBmp.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                    return memoryStream.ToArray();
                }
            }
            finally
            {
                if (scaledBmp != null)
                {
                    scaledBmp.Dispose();
                }
                // Runs even if decoding throws, so a failed decode also uses up the stream.
                KillPictureStream();
                DebugHelper.PrintMemInfo(false);
                DebugHelper.GcAll(100);
            }
        }

        /// <summary>
        /// Handle BMP processing for C# also.
        /// </summary>
        /// <returns>A bitmapImage type.  Not animated.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private BitmapImage DecodeJPG()
        {
            if (pictureStream == null)
            {
                throw new InvalidOperationException("Stream no longer available");
            }

            using (Bitmap decodedBitmapFromImage = new Bitmap(pictureStream))
            {
                BitmapImage ret = new BitmapImage(decodedBitmapFromImage.Width, decodedBitmapFromImage.Height);

                ImageCodecInfo bmpCodecInfo;
                Encoder enc = Encoder.Quality;
                ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                bmpCodecInfo = encoders.Where(codec => codec.MimeType == "image/bmp").FirstOrDefault();
                EncoderParameters encParams = new EncoderParameters();
                encParams.Param[0] = new EncoderParameter(enc, 100L);
                // MemoryStream over an existing array cannot grow, so ret.BitmapArray must hold
                // the whole encoded BMP. If it is too small, Save throws and Decode() reports
                // InvalidDataException.
                using (MemoryStream newBufferStream = new MemoryStream(ret.BitmapArray))
                {
                    decodedBitmapFromImage.Save(newBufferStream, bmpCodecInfo, encParams);
                }

                KillPictureStream();
                return ret;
            }
        }

        /// <summary>
        /// Physically delete managed stream object to save(!) memory
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void KillPictureStream()
        {
            // The null check makes repeated calls harmless. Afterwards every decode method throws
            // InvalidOperationException.
            if (pictureStream != null)
            {
                pictureStream.Dispose();
                GiveUpPictureStreamOwnership();
            }
        }

        /// <summary>
        /// Give up storage ownership to this decoder instance
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GiveUpPictureStreamOwnership()
        {
            // Only clears the field; the stream itself stays open for whoever still holds it.
            pictureStream = null;
        }

        /// <summary>
        /// Perform application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // The flag under the lock makes sure the stream is released only once, even if Dispose
            // is called again or from several threads.
            lock (this)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
            }
            // After an explicit Dispose the finalizer no longer runs.
            GC.SuppressFinalize(this);
            KillPictureStream();
        }

        /// <summary>
        /// Dtor
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        ~P20ImageBlobSliceDecoder()
        {
            Dispose();
        }

        private bool _disposed;
    }
}
