/*
 * Exposes the native E57Writer.dll to managed code through P/Invoke, using cdecl calls and ANSI
 * strings. New opens a writer for a file path and returns a UInt64 handle. Every other native call
 * takes that handle, and Release gives it back. The header calls send ScanMetaData or
 * ImageMetaData structs by value. The data calls send point coordinates and intensities per scan
 * line, or raw image bytes per projection. The Image2DProjection wrappers convert the enum to the
 * Int32 the native functions expect.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Alrinor.Scanning.Data;

namespace Alrinor.Scanning.Measurement
{
    public static class E57Writer
    {
        // The epoch begins at zero minutes after the 00:00 UTC on 1 January 1970
        private static readonly DateTime dateTimeOffset = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        /// <summary>
        /// Members are numbered implicitly from 0 (None) to 4 (Cylindrical), and the wrappers pass
        /// these integers as the projection, so reordering the members changes what the native side
        /// receives.
        /// </summary>
        public enum Image2DProjection
        {
            None,
            Visual,
            Pinhole,
            Spherical,
            Cylindrical
        };

        /// <summary>
        /// Passed by value with default sequential layout, so field order and types must match the
        /// native struct. Each LPStr field is marshalled as an ANSI null-terminated string.
        /// </summary>
        public struct ImageMetaData
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string Name;
            [MarshalAs(UnmanagedType.LPStr)]
            public string Description;
            [MarshalAs(UnmanagedType.LPStr)]
            public string ImageGuid;
            [MarshalAs(UnmanagedType.LPStr)]
            public string ScanGuid;
            [MarshalAs(UnmanagedType.LPStr)]
            public string SensorVendor;
            [MarshalAs(UnmanagedType.LPStr)]
            public string SensorModel;
            [MarshalAs(UnmanagedType.LPStr)]
            public string SensorSerialNr;

            public Int64 AcquisitionTime;
            public Quaternion Rotation;
            public Translation Translation;
            public Int64 ImageSize;

            public double FocalLength;
            public Int32 Height;
            public Int32 Width;
            public double PixelHeight;
            public double PixelWidth;
            public double PrincipalPointX;
            public double PrincipalPointY;
        } 

        /// <summary>
        /// Forms part of the marshalled layout of both metadata structs, so x, y and z must stay in
        /// this order.
        /// </summary>
        public struct Translation
        {
            public double x;
            public double y;
            public double z;
        }

        /// <summary>
        /// The components are laid out w first, then x, y and z; the native side reads them in this
        /// order.
        /// </summary>
        public struct Quaternion
        {
            public double w;
            public double x;
            public double y;
            public double z;
        }

        /// <summary>
        /// Follows the same marshalling rules as ImageMetaData: sequential layout with LPStr
        /// strings, so fields can't be reordered without matching native changes.
        /// </summary>
        public struct ScanMetaData
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string Name;
            [MarshalAs(UnmanagedType.LPStr)]
            public string Description;
            [MarshalAs(UnmanagedType.LPStr)]
            public string ScanGuid;
            [MarshalAs(UnmanagedType.LPStr)]
            public string SensorVendor;
            [MarshalAs(UnmanagedType.LPStr)]
            public string SensorModel;
            [MarshalAs(UnmanagedType.LPStr)]
            public string SensorSerialNr;
            [MarshalAs(UnmanagedType.LPStr)]
            public string FirmwareVersion;
            [MarshalAs(UnmanagedType.LPStr)]
            public string SoftwareVersion;

            public Int64 AcquisitionTime;
            public Quaternion Rotation;
            public Translation Translation;
            public Int32 NumAz;
            public Int32 NumEl;
        } 

        public static Int64 GetSecondsSinceEpoch(DateTime timestamp)
        {
            // TotalSeconds is a double, and Convert.ToInt64 rounds it to the nearest whole second
            // with ties going to even. For example, 1.5 s after the epoch gives 2, 2.5 s gives 2
            // and one day gives 86400. Timestamps before the epoch give negative values.
            return Convert.ToInt64((timestamp - dateTimeOffset).TotalSeconds);
        }

        [DllImport("E57Writer.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "E57Writer_New")]
        private static extern UInt64 E57Writer_New(char[] filePath);

        public static UInt64 New(String filePath)
        {
            // The explicit \0 ends the character array so the native side can read it as a C
            // string; the ANSI charset narrows each char to a single byte.
            var filePathTerminated = filePath + "\0";
            return E57Writer_New(filePathTerminated.ToCharArray());
        }

        [DllImport("E57Writer.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "E57Writer_Release")]
        [return: MarshalAsAttribute(UnmanagedType.I1)]
        public static extern bool Release(UInt64 handle);

        /// <summary>
        /// This overload takes the projection as a raw Int32; the wrapper further down accepts an
        /// Image2DProjection.
        /// </summary>
        [DllImport("E57Writer.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "E57Writer_WriteImageHeader")]
        public static extern Int32 WriteImageHeader(UInt64 handle, Int32 projection, ImageMetaData metaData);

        [DllImport("E57Writer.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "E57Writer_WriteImageData")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool E57Writer_WriteImageData(UInt64 handle, Int32 projection, Int32 index, Int64 size, IntPtr arrayPtr);

        /// <summary>
        /// The bytes are copied into unmanaged memory from AllocHGlobal, the pointer is handed to
        /// the native call, and the block is freed once the call returns, so the native side cannot
        /// keep the pointer. The size argument is passed as given and is not compared with
        /// arrayBytes.Length. A null array throws before any memory is allocated.
        /// </summary>
        public static bool WriteImageData(UInt64 handle, Image2DProjection projection, Int32 index, Int64 size, Byte[] arrayBytes) 
        {
            var arrayPtr = Marshal.AllocHGlobal(arrayBytes.Length);
            Marshal.Copy(arrayBytes, 0, arrayPtr, arrayBytes.Length);
            var retVal = E57Writer_WriteImageData(handle, (int)projection, index, size, arrayPtr);
            Marshal.FreeHGlobal(arrayPtr);
            return retVal;
        }

        [DllImport("E57Writer.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "E57Writer_WriteScanHeader")]
        public static extern Int32 WriteScanHeader(UInt64 handle, ScanMetaData metaData);

        public static Int32 WriteImageHeader(UInt64 handle, Image2DProjection projection, ImageMetaData metaData)
        {
            return WriteImageHeader(handle, (int)projection, metaData);
        }

        /// <summary>
        /// Each float array is passed as a pointer to its first element, and numOfPoints tells the
        /// native side how many entries to read. The bool return has no MarshalAs, so it is read as
        /// a 4-byte Win32 BOOL, whereas Release and E57Writer_WriteImageData read a single byte.
        /// </summary>
        [DllImport("E57Writer.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "E57Writer_WriteScanLineData")]
        public static extern bool WriteScanLineData(    UInt64 handle, 
                                                        Int32 lineIdx, 
                                                        Int32 numOfPoints, 
                                                        float[] xData,
                                                        float[] yData,
                                                        float[] zData,
                                                        float[] intData);

        /// <summary>
        /// As with WriteScanLineData, the bool result is read as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("E57Writer.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "E57Writer_FinalizeScanLineData")]
        public static extern bool FinalizeScanLineData(UInt64 handle, Int32 index);
    }
}
