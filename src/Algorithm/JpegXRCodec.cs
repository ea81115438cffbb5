/*
 * Decodes and encodes JPEG XR images by pinning managed arrays and passing their addresses to the
 * native library JpegXRc.dll, and converts 48-bit RGB pixels to 24-bit BGR. Decode first parses
 * the container header to learn width and height, sizes a pixel array from them, calls the native
 * decoder, and optionally narrows the result to 8 bits per channel. A lock-guarded singleton owns
 * a 24 MiB unmanaged working buffer registered with the library through SetBuffers, and Dispose
 * unregisters and frees it. The single ObjLock guards instance creation and disposal and also
 * serializes every ThreadSafe wrapper, so wrapped native calls never overlap buffer setup or
 * teardown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace Alrinor.Scanning.Algorithm
{
    public partial class JpegXRCodec
    {
        /// <summary>
        /// Runs once before the type is first used and issues the same index -1, zero-length,
        /// null-pointer SetBuffers call that Dispose issues last, so the native slots start in the
        /// state Dispose leaves them in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static JpegXRCodec()
        {
            SetBuffers(-1, 0, IntPtr.Zero);
        }

        #region DLL imports
        /// <summary>
        /// Callers use index -1 with zero length and a null pointer as a reset, a slot index with a
        /// length and pointer to register memory, and a slot index with zero length to unregister
        /// it; every caller treats a nonzero return as failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DllImport("JpegXRc.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "SetStaticPtrC")]
        private static extern int SetBuffers(int i, int s, IntPtr ptr);

        [MethodImpl(MethodImplOptions.NoInlining)]
        [DllImport("JpegXRc.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "ReadJxrImg")]
        private static extern int ReadJxrImage(IntPtr img, ref Int32 size, String filenameJxr);

        [MethodImpl(MethodImplOptions.NoInlining)]
        [DllImport("JpegXRc.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "WriteJxrImg")]
        private static extern int WriteJxrImage(IntPtr img, ref Int32 size, String filenameJxr, IntPtr measures);

        [MethodImpl(MethodImplOptions.NoInlining)]
        [DllImport("JpegXRc.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "EncodeJxrImg")]
        private static extern int EncodeImg([In] IntPtr img, ref Int32 len, [In] IntPtr imgjxr, [In] IntPtr size, ref Int32 numberofOutputBytes);

        /// <summary>
        /// img and len carry the pixel data and its byte count, size points to three Int32 values
        /// (width, height, channels), and numberofOutputBytes carries the output capacity in and
        /// the encoded byte count out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DllImport("JpegXRc.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "EncodeJxrImg2")]
        private static extern int EncodeImgAuto([In] IntPtr img, ref Int32 len, [In] IntPtr imgjxr, [In] IntPtr size, ref Int32 numberofOutputBytes);

        [MethodImpl(MethodImplOptions.NoInlining)]
        [DllImport("JpegXRc.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "DecodeJxrImg")]
        private static extern int DecodeImg([In] IntPtr img, ref Int32 len, [In] IntPtr imgjxr, [In] IntPtr size, ref Int32 numberofInputBytes);

        /// <summary>
        /// img is the destination pixel array, imgjxr the encoded input, size the same three-Int32
        /// block as for encoding; Decode maps a return of -101 to OutOfMemoryException and any
        /// other nonzero value to Exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DllImport("JpegXRc.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "DecodeJxrImg2")]
        private static extern int DecodeImgAuto([In] IntPtr img, ref Int32 len, [In] IntPtr imgjxr, [In] IntPtr size, ref Int32 numberofInputBytes);

        /// <summary>
        /// Passed by reference, and SetEncoderQuality caches whatever the variable holds after the
        /// call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DllImport("JpegXRc.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "SetQuality")]
        private static extern int SetQuality([In] ref float quality);

        [MethodImpl(MethodImplOptions.NoInlining)]
        [DllImport("JpegXRc.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "GetQuality")]
        private static extern int GetQuality(ref float quality);
        #endregion



        // number of arrays needed
        private readonly IntPtr[] buffer = new IntPtr[5];
        /// <summary>
        /// Used as the loop stride in Convert48bRgbTo24bBgr: three output bytes, one per channel,
        /// per pixel.
        /// </summary>
        public const int Depth = 3; // Bytes per pixel.
        private static readonly TraceSource Logger = new TraceSource("JpegXRCodec");
        /// <summary>
        /// Overwritten by SetEncoderQuality after each SetQuality call.
        /// </summary>
        private static float Quality = 0.6f;

        // Singleton implementation
        private static readonly object ObjLock = new object();
        /// <summary>
        /// Created lazily by GetInstance and cleared by Dispose, always under ObjLock.
        /// </summary>
        private static JpegXRCodec instance;

        #region Constructor/Destructor

        /// <summary>
        /// Resets the library, then registers slot 0 with 12*1024*1024*2 = 25,165,824 bytes; slot 0
        /// is the only one of the five this class fills.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private JpegXRCodec()
        {
            SetBuffers(-1, 0, IntPtr.Zero);
            SetBuffer(0, 12 * 1024 * 1024 * 2 /* 12 Megapixel, 2 bytes per pixel*/);
        }

        /// <summary>
        /// Dispose returns at once when the static instance is already null, so a finalizer run
        /// after disposal does nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        ~JpegXRCodec()
        {
            Dispose();
        }

        /// <summary>
        /// Under ObjLock, unregisters and frees every filled slot, then resets the library;
        /// clearing instance lets the next GetInstance build a new codec and allocate a fresh
        /// buffer. Any exception is logged and rethrown, and a nonzero reset result is raised as
        /// OutOfMemoryException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            try
            {
                lock (ObjLock)
                {
                    if (instance == null) return;

                    // Counts slots alongside the foreach because CleanBuffer addresses a slot by
                    // index.
                    int i = 0;
                    // clean and release memory in static DLL
                    foreach (var buf in buffer)
                    {
                        if (buf != IntPtr.Zero)
                            CleanBuffer(i);
                        i++;
                    }
                    var r = SetBuffers(-1, 0, IntPtr.Zero);
                    if (r != 0)
                        throw new OutOfMemoryException("JpegXRCodec:Dispose: " + r);

                    instance = null;
                    // Only reached after cleanup succeeded, so the finalizer does not run Dispose
                    // a second time.
                    GC.SuppressFinalize(this);
                    Logger.TraceInformation("JpegXRCodec Disposed");
                }
            }
            catch (Exception e)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Throws rather than overwrite a filled slot. The pointer is stored before registration so
        /// that, if SetBuffers fails, Dispose can still find, unregister and free it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetBuffer(Int32 i, Int32 len)
        {
            if (buffer[i] != IntPtr.Zero)
                throw new OutOfMemoryException();
            IntPtr tmpbuffer = Marshal.AllocHGlobal(len);
            buffer[i] = tmpbuffer;
            int r = SetBuffers(i, len, tmpbuffer);
            if (r != 0)
                throw new OutOfMemoryException("JpegXRCodec:SetBuffer: " + r);
        }
        /// <summary>
        /// Unregisters the slot with the library before freeing it, so the memory is released only
        /// after registration is undone; if unregistering fails, it throws before freeing and the
        /// slot stays filled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CleanBuffer(Int32 i)
        {
            if (buffer[i] == IntPtr.Zero)
                throw new OutOfMemoryException();
            var r = SetBuffers(i, 0, IntPtr.Zero);
            if (r != 0)
                throw new OutOfMemoryException("JpegXRCodec:CleanBuffer: " + r);
            Marshal.FreeHGlobal(buffer[i]); buffer[i] = IntPtr.Zero;
        }
        #endregion

        #region singleton handling

        /// <summary>
        /// The lock makes concurrent first callers share one instance; ?? constructs and stores it
        /// only when none exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static JpegXRCodec GetInstance()
        {
            lock (ObjLock)
            {
                return instance ?? (instance = new JpegXRCodec());
            }
        }

        /// <summary>
        /// Monitor locks are reentrant, so Dispose taking ObjLock again on this thread does not
        /// deadlock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DisposeInstance()
        {
            lock (ObjLock)
            {
                if (instance == null)
                {
                    return;
                }
                instance.Dispose();
            }
        }

        #endregion

        #region private java methods
        /// <summary>
        /// Forces collection only when DebugHelper reports under 25 MB of virtual memory: below 20
        /// MB it passes 10000 to GcAll, otherwise 100. Example: 22,528 KB gives 22 MB, which is
        /// under 25 but not under 20, so GcAll(100). PrintMemInfo runs on every call, told whether
        /// a collection was forced.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CollectGarbageIfLowOnMemory()
        {
            ulong virtMemInKb;
            bool triggeredBefore = false;

            if (DebugHelper.TryGetVirtMemoryInKb(out virtMemInKb) && virtMemInKb / 1024/*MB*/ < 25)
            {
                // second user request that gets here can be delayed by the GCs and cause the memory to blow-up
                var availableMemInMb = virtMemInKb / 1024;
                var criticalLowMemory = availableMemInMb < 20;
                DebugHelper.GcAll(criticalLowMemory ? 10000 : 100);
                triggeredBefore = true;
                Logger.TraceEvent(TraceEventType.Warning, 0, string.Format("Forcing {0}GC because of low Virtual Memory: {1}",
                    criticalLowMemory ? "Hard! " : "", virtMemInKb / 1024));
            }

            DebugHelper.PrintMemInfo(triggeredBefore);
        }

        /// <summary>
        /// A handle made by new GCHandle() is not allocated, so handles whose Alloc never ran in
        /// the caller's try block are skipped instead of throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void FreeHandle(ref GCHandle handle)
        {
            if (handle.IsAllocated && handle.Target != null)
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Reads the little-endian container header: a 4-byte identifier, the offset of the first
        /// IFD, a 16-bit entry count, then 12-byte entries (2-byte tag, 2-byte type, 4-byte count,
        /// 4-byte value). Tags 0xBC80 and 0xBC81 supply width and height, each required to have
        /// type 4 and count 1 and to be below 100000. Failures raise numbered errors 1 to 7, and
        /// the returned Texture carries only the size.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Texture GetImageDataFromJpegXRHeader(byte[] jxrImage)
        {
            var memStream = new MemoryStream(jxrImage);
            var reader = new BinaryReader(memStream);
            var isValid = true;

            // JpegXR Header
            var headerVal = reader.ReadInt32(); // Header Identifier
            // Read as little-endian, this constant matches the leading bytes 0x49 0x49 0xBC 0x01.
            isValid &= (headerVal == 0x1BC4949); // II-Code for JpegXR
            if (!isValid)
                DecodeImageDataFromJpegXRHeaderError(1);

            int firstIfdOffset = reader.ReadInt32(); // Pointer to start of first IFD

            // IFD
            reader.BaseStream.Seek(firstIfdOffset, SeekOrigin.Begin); // Move te Stream to first IFD
            short numberOfIFDEntries = reader.ReadInt16();
            // A negative count passes this check, but the loop then never runs and error 7 is
            // raised below.
            isValid &= numberOfIFDEntries < 100;
            if (!isValid)
                DecodeImageDataFromJpegXRHeaderError(2);

            // height, width
            uint height = 0;
            uint width = 0;

            // intpeformat not necessary, fixed by 0x2112 and 0x02
            for (int i = 0; i < numberOfIFDEntries; i++)
            {
                UInt16 field = reader.ReadUInt16();

                switch (field)
                {
                    case 0xBC80: // size x
                        {
                            isValid &= reader.ReadInt16() == 0x04;
                            isValid &= reader.ReadInt32() == 0x01;
                            if (!isValid)
                                DecodeImageDataFromJpegXRHeaderError(3);

                            width = reader.ReadUInt32();
                            isValid &= width < 100000;
                            if (!isValid)
                                DecodeImageDataFromJpegXRHeaderError(4);
                            break;
                        }

                    case 0xBC81: // size y
                        {
                            isValid &= reader.ReadInt16() == 0x04;
                            isValid &= reader.ReadInt32() == 0x01;
                            if (!isValid)
                                DecodeImageDataFromJpegXRHeaderError(5);

                            height = reader.ReadUInt32();
                            isValid &= height < 100000;
                            if (!isValid)
                                DecodeImageDataFromJpegXRHeaderError(6);
                            break;
                        }

                    default:
                        // Skips the type, count and value of an entry whose tag is not needed,
                        // which is the remaining 10 bytes of its 12.
                        reader.BaseStream.Seek(10, SeekOrigin.Current);
                        break;
                }

                // Stops scanning once both dimensions are known, so later entries are never read.
                if (width != 0 && height != 0) break;

            }

            isValid &= ((width != 0) && (0 != height));
            if (!isValid)
                DecodeImageDataFromJpegXRHeaderError(7);

            return new Texture(Texture.Format.R16G16B16, (Int32)width, (Int32)height, 0, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DecodeImageDataFromJpegXRHeaderError(int i)
        {
            throw new Exception("Could not read JpegXRHeader: " + i);
        }

        #endregion

        #region private altair named emthods

        /// <summary>
        /// Loads the whole file into memory and decodes it with toHdr set, so the result is the
        /// native 16-bit-per-channel pixel data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] ReadImage(string filenameJxr, Int32 width, Int32 height, Int32 depth)
        {
            byte[] jxrbuffer;
            using (FileStream sr = File.OpenRead(filenameJxr))
            {
                Int64 len = sr.Length;

                jxrbuffer = new byte[len];
                // The MemoryStream wraps jxrbuffer and cannot grow, so copying fills the array in
                // place.
                sr.CopyTo(new MemoryStream(jxrbuffer));
            }

            Texture texture;

            bool toHdr = true;
            texture = Decode(jxrbuffer, toHdr);

            return texture.PixelStorage;
        }


        /// <summary>
        /// Reads each 6-byte input pixel as three little-endian UInt16 values and writes them as
        /// three bytes in reverse order, so the output is half the input length. Values above 16383
        /// clamp to 255; others shift right by 6. Examples: 8000 becomes 125, 16383 becomes 255,
        /// 20000 clamps to 255.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Convert48bRgbTo24bBgr(byte[] hdrImage)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(hdrImage));
            int length = hdrImage.Length / 2;
            byte[] dest = new byte[length];
            for (int i = 0; i < length; i += Depth)
            {
                UInt16 t1 = reader.ReadUInt16();
                UInt16 t2 = reader.ReadUInt16();
                UInt16 t3 = reader.ReadUInt16();
                dest[i] = (byte)(t3 > 16383 ? 255 : t3 >> 6); //16383=(2^16-1)/4
                dest[i + 1] = (byte)(t2 > 16383 ? 255 : t2 >> 6);
                dest[i + 2] = (byte)(t1 > 16383 ? 255 : t1 >> 6);
            }
            return dest;
        }

        /// <summary>
        /// Sizes the output from the header, pins pixels, data and the size block so their
        /// addresses stay fixed during the native call, and frees the handles in finally whether or
        /// not decoding succeeds. Passing toHdr false replaces the texture with a B8G8R8 one
        /// holding the converted bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Texture Decode(byte[] data, bool toHdr)
        {
            CollectGarbageIfLowOnMemory();

            // get the width and heightfrom data, create image from that
            Texture img = GetImageDataFromJpegXRHeader(data);
            Int32[] imgSize = new[] { img.Width, img.Height, img.Channels };

            // Multiplied in 64 bits so a large header cannot overflow Int32. Example: 4000 x 3000
            // at 6 bytes per pixel is 72,000,000 and passes; 100000 x 100000 at 6 exceeds
            // Int32.MaxValue and raises error 8.
            Int64 blenLong = (Int64)img.Width * (Int64)img.Height * (Int64)img.BytesPerPixel;
            if (blenLong <= 0 || blenLong > Int32.MaxValue)
                DecodeImageDataFromJpegXRHeaderError(8);
            Int32 blen = (Int32)blenLong;
            byte[] pixels = new byte[blen];

            GCHandle pixelsHandle = new GCHandle();
            GCHandle encodedimageHandle = new GCHandle();
            GCHandle sizeHandle = new GCHandle();

            try
            {
                pixelsHandle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
                encodedimageHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
                sizeHandle = GCHandle.Alloc(imgSize, GCHandleType.Pinned);

                int dataBytes = data.Length;                // dataBytes is given as input.
                int pixelsBytes = pixels.Length;

                // Reports the pixel array size to the GC as extra pressure for the duration of the
                // native decode.
                GC.AddMemoryPressure(blen);
                int retVal = DecodeImgAuto(pixelsHandle.AddrOfPinnedObject(), ref pixelsBytes, encodedimageHandle.AddrOfPinnedObject(), sizeHandle.AddrOfPinnedObject(), ref dataBytes);
                GC.RemoveMemoryPressure(blen);

                if (retVal != 0)
                {
                    if (retVal == -101)
                    {
                        throw new OutOfMemoryException("Decode jpegXR: " + retVal);
                    }
                    else
                    {
                        throw new Exception("Decode jpegXR: " + retVal);
                    }
                }

                // The header texture keeps its R16G16B16 format when toHdr is true.
                if (!toHdr) img = new Texture(Texture.Format.B8G8R8, img.Width, img.Height);
                img.PixelStorage = (toHdr ? pixels : Convert48bRgbTo24bBgr(pixels));

            }
            finally
            {
                FreeHandle(ref pixelsHandle);
                FreeHandle(ref encodedimageHandle);
                FreeHandle(ref sizeHandle);
            }
            return img;
        }

        /// <summary>
        /// Encodes the 48-bit texture into output at the cached Quality; numberofOutputBytes gives
        /// the JPEG XR bytes written.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Encode(Texture img, byte[] output, out int numberofOutputBytes)
        {
            // The native encoder reads width, height and channels from this pinned three-Int32
            // block.
            Int32[] imgSize = new[] { img.Width, img.Height, img.Channels };

            GCHandle pixelsHandle = new GCHandle();
            GCHandle encodedimageHandle = new GCHandle();
            GCHandle sizeHandle = new GCHandle();

            try
            {
                // Pins the caller's own pixel array and output array; the library writes into
                // output directly.
                pixelsHandle = GCHandle.Alloc(img.PixelStorage, GCHandleType.Pinned);
                encodedimageHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
                sizeHandle = GCHandle.Alloc(imgSize, GCHandleType.Pinned);

                int pixelsBytes = img.PixelStorage.Length;
                // The output capacity goes in, the number of bytes written comes back.
                numberofOutputBytes = output.Length;

                int retVal = EncodeImgAuto(pixelsHandle.AddrOfPinnedObject(), ref pixelsBytes, encodedimageHandle.AddrOfPinnedObject(), sizeHandle.AddrOfPinnedObject(), ref numberofOutputBytes);

                // The status codes map to exceptions the same way as in Decode.
                if (retVal != 0)
                {
                    if (retVal == -101)
                    {
                        throw new OutOfMemoryException("Encode jpegXR: " + retVal);
                    }
                    else
                    {
                        throw new Exception("Encode jpegXR: " + retVal);
                    }
                }
            }
            finally
            {
                FreeHandle(ref pixelsHandle);
                FreeHandle(ref encodedimageHandle);
                FreeHandle(ref sizeHandle);
            }
        }

        /// <summary>
        /// Returns the native status unchanged and caches the post-call value in Quality even when
        /// that status is nonzero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Int32 SetEncoderQuality(ref float quality)
        {
            Int32 ret = SetQuality(ref quality);
            Quality = quality;
            return ret;
        }


        #endregion

        #region THREAD SAFE PUBLIC METHODS

        /// <summary>
        /// Holds ObjLock, the same lock used by GetInstance and Dispose, so only one wrapped decode
        /// runs at a time and none overlaps buffer registration or release.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Texture DecodeThreadSafe(byte[] encodedImg, bool toHdr = true)
        {
            lock (ObjLock)
            {
                return JpegXRCodec.Decode(encodedImg, toHdr);
            }
        }

        /// <summary>
        /// Serialized the same way as decoding, so encodes, decodes and quality changes made
        /// through these wrappers never interleave.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void EncodeThreadSafe(Texture img, byte[] output, out int numberofOutputBytes)
        {
            lock (ObjLock)
            {
                Encode(img, output, out numberofOutputBytes);
            }
        }

        /// <summary>
        /// Keeps the native quality setting and the cached Quality field consistent with each other
        /// across threads.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int SetQualityThreadSafe(ref float quality)
        {
            lock (ObjLock)
            {
                return SetEncoderQuality(ref quality);
            }
        }

        /// <summary>
        /// Wraps the file read as well as the decode, so concurrent callers block for the whole
        /// disk read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] ReadImageThreadSafe(string filenameJxr, Int32 width, Int32 height, Int32 depth)
        {
            lock (ObjLock)
            {
                return ReadImage(filenameJxr, width, height, depth);
            }
        }

        /// <summary>
        /// Serialized under the same lock as the native calls, so a conversion waits behind any
        /// running encode or decode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Convert48bRgbTo24bBgrThreadSafe(byte[] hdrImage)
        {
            lock (ObjLock)
            {
                return Convert48bRgbTo24bBgr(hdrImage);
            }
        }

        #endregion
    }
}
