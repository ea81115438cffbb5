/*
 * Managed bindings for the native library acfilters.dll, which is reached through a UInt64 handle
 * that New returns and Release gives back. The wrappers pass that handle along with the other
 * settings: a logger, a kernel directory, the input and output scan-line delegates, and a
 * Parameters block that SetDefaultParameters can partly fill. InitializeUsingDevice, Run and
 * Cancel drive the work. The native calls that return void report no status, so failures are read
 * afterwards through ErrorOccured, ErrorCode and ErrorMessage. Strings cross the boundary as
 * null-terminated UTF-8 byte buffers, converted by GetManagedString and GetUnmanagedString.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

// ReSharper disable once InconsistentNaming
namespace Alrinor.Scanning.Measurement
{
    public static class AcFilters
    {
        /// <summary>
        /// Interface level of these bindings, fixed at 12; the loaded library reports its own level
        /// in the ApiLevel field of Version.
        /// </summary>
        public const int ApiLevel = 12;

        /// <summary>
        /// Marshaled as a 4-byte int inside Parameters, so each name stands for the exact number
        /// the native library receives.
        /// </summary>
        public enum ScannerType
        {
            P20 = 0,
            P25 = 1,
            P40 = 1,
            Unknown = 100,
        }

        /// <summary>
        /// Returned by AcceleratorDeviceType for a given device index.
        /// </summary>
        public enum DeviceType
        {
            GPU = 0,
            CPU = 1,
            Unknown = 100,
        }

        /// <summary>
        /// Returned by ErrorCode; Ok is 0 and Unknown is 100, with no codes defined between 5 and
        /// 100.
        /// </summary>
        public enum Error
        {
            Ok = 0,
            Initialization = 1,
            Execution = 2,
            Statistics = 3,
            MemoryAllocation = 4,
            NotEnoughAvailableMemoryTryLater = 5,
            Unknown = 100,
        }

        /// <summary>
        /// Passed by the native side to LogCallback and forwarded unchanged to the Action given to
        /// SetLogCallback.
        /// </summary>
        public enum LogType
        {
            Verbose = 0,
            Information = 1,
            Warning = 2,
            Error = 3,
        }

        /// <summary>
        /// Cdecl makes the function pointer handed to native code match the library's calling
        /// convention; logMessage is a raw pointer that SetLogCallback decodes as UTF-8 before use.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LogCallback(ulong context, LogType logType, IntPtr logMessage);

        /// <summary>
        /// Returns a byte, not a bool, so the native side reads one byte; RegisterInputCallbacks
        /// passes through whatever byte the managed function returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate byte HasNextCallback(ulong context, uint scanLineId);

        /// <summary>
        /// ScanLine arrives by value, so only its count and pointers are copied; writes through
        /// those pointers land in the memory the native caller supplied.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ReadNextCallback(ulong context, uint scanLineId, ScanLine scanLine);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void WriteNextCallback(ulong context, uint scanLineId, ScanLine scanLine);

        /// <summary>
        /// Pack = 1 with five uints gives a 20-byte block that GetVersion returns by value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Version
        {
            public uint Major;
            public uint Minor;
            public uint Build;
            public uint Revision;

            public uint ApiLevel;
        }

        /// <summary>
        /// Pack = 1 leaves no padding: 4 (Type) + 4 + 4 + 1 + 1 + 4 + 4 + 1 + 1 + 4 + 4 + 1 + 1 + 1
        /// + 1 + 4 (MaximumRange) = 40 bytes. Field order and types must therefore match the native
        /// layout exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Parameters
        {
            public ScannerType Type;

            public uint LineSize;
            public uint LineCount;

            public Byte RunAmbiguityFilter;

            public Byte RunMixedPixelDetection;
            public Single MixedPixelDetection_ThresholdF;
            public Single MixedPixelDetection_ThresholdDistanceDiff;
            public Byte MixedPixelDetection_UseWfdFlags;
            public Byte MixedPixelDetection_OverwriteSaturatedPoints;
            public Single MixedPixelDetection_Outlier_Sigma;
            public int MixedPixelDetection_Dilate_MinimumNeighbourhoodPixels;

            public Byte RunSmoothingFilter;
            public Byte SmoothingFilter_FilterSaturatedPoints;
            public Byte SmoothingFilter_FilterArtefactPoints;

            public Byte RunBumpFilter;

            public int MaximumRange;
        }

        /// <summary>
        /// Packed to 10 bytes (one UInt16 and eight Bytes), so pointer arithmetic on ScanLine.Meta
        /// advances 10 bytes per entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PointMetaInfo
        {
            public UInt16 Snr;
            public Byte Saturated;
            public Byte Outlier;
            public Byte MixedPixel;
            public Byte MixedPixelProb;
            public Byte HardwareEvil;
            public Byte Evil;
            public Byte Wfd;
            public Byte Ambiguity;
        }

        /// <summary>
        /// Holds a point count and five unmanaged pointers; reading or writing through them needs
        /// an unsafe context.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ScanLine
        {
            public uint NumberOfPoints;

            unsafe public float* Azimuth;
            unsafe public float* Elevation;
            unsafe public float* Range;
            unsafe public float* Intensity;
            unsafe public PointMetaInfo* Meta;
        }

        /// <summary>
        /// The returned handle is the first argument of every later call that takes one, until
        /// Release.
        /// </summary>
        [DllImport("acfilters.dll", EntryPoint = "AcFilters_New", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt64 New();

        [DllImport("acfilters.dll", EntryPoint = "AcFilters_GetVersion", CallingConvention = CallingConvention.Cdecl)]
        public static extern Version GetVersion();

        /// <summary>
        /// I1 marshals the native return as a one-byte boolean rather than the default four-byte
        /// one.
        /// </summary>
        [DllImport("acfilters.dll", EntryPoint = "AcFilters_Release", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern Boolean Release(UInt64 handle);

        [DllImport("acfilters.dll", EntryPoint = "AcFilters_ErrorOccured", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern Boolean ErrorOccured(UInt64 handle);

        [DllImport("acfilters.dll", EntryPoint = "AcFilters_ErrorCode", CallingConvention = CallingConvention.Cdecl)]
        public static extern Error ErrorCode(UInt64 handle);

        /// <summary>
        /// With no EntryPoint given, the method name itself is the exported symbol looked up; the
        /// public ErrorMessage wraps this and converts the result.
        /// </summary>
        [DllImport("acfilters.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AcFilters_ErrorMessage(UInt64 p0);

        [DllImport("acfilters.dll", EntryPoint = "AcFilters_DeviceCount", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint DeviceCount(UInt64 handle);

        [DllImport("acfilters.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AcFilters_DevicePlatformName(UInt64 p0, uint p1);

        [DllImport("acfilters.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AcFilters_DevicePlatformVendor(UInt64 p0, uint p1);

        [DllImport("acfilters.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AcFilters_DevicePlatformVersion(UInt64 p0, uint p1);

        [DllImport("acfilters.dll", EntryPoint = "AcFilters_AcceleratorDeviceType", CallingConvention = CallingConvention.Cdecl)]
        public static extern DeviceType AcceleratorDeviceType(UInt64 handle, uint device);

        [DllImport("acfilters.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AcFilters_DeviceName(UInt64 p0, uint p1);

        [DllImport("acfilters.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AcFilters_DeviceDriverVersion(UInt64 p0, uint p1);

        [DllImport("acfilters.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AcFilters_DeviceOpenClVersion(UInt64 p0, uint p1);

        /// <summary>
        /// Receives a pointer from GetUnmanagedString; the public RegisterKernelDirectory handles
        /// allocation and release.
        /// </summary>
        [DllImport("acfilters.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AcFilters_RegisterKernelDirectory(UInt64 p0, IntPtr p1);

        [DllImport("acfilters.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AcFilters_SetLogger(UInt64 p0, long p1, LogCallback p2);

        [DllImport("acfilters.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AcFilters_RegisterInputCallbacks(UInt64 p0, UInt64 p1, HasNextCallback p2, ReadNextCallback p3);

        [DllImport("acfilters.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AcFilters_RegisterOutputCallbacks(UInt64 p0, UInt64 p1, WriteNextCallback p2);

        /// <summary>
        /// Takes a pointer to a caller-allocated Parameters block, which it fills in place.
        /// </summary>
        [DllImport("acfilters.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AcFilters_SetDefaultParameters(IntPtr p0);

        /// <summary>
        /// Parameters is copied by value into the call, so later changes to the caller's struct do
        /// not reach an initialized handle.
        /// </summary>
        [DllImport("acfilters.dll", EntryPoint = "AcFilters_InitializeUsingDevice", CallingConvention = CallingConvention.Cdecl)]
        public static extern void InitializeUsingDevice(UInt64 handle, uint device, Parameters parameters);

        [DllImport("acfilters.dll", EntryPoint = "AcFilters_Run", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Run(UInt64 handle);

        [DllImport("acfilters.dll", EntryPoint = "AcFilters_Cancel", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Cancel(UInt64 handle);

        [DllImport("acfilters.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AcFilters_Statistics(UInt64 p0);

        /// <summary>
        /// Copies a null-terminated UTF-8 string from unmanaged memory into a new managed string,
        /// leaving the unmanaged buffer untouched.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        static string GetManagedString(IntPtr intPtr)
        {
            // Counts bytes, not characters, up to the first zero byte, so a multi-byte UTF-8
            // character adds more than one to length.
            int length = 0;
            while (Marshal.ReadByte(intPtr, length) != 0)
                ++length;
            // The extra zero byte decodes to a trailing '\0' char that the string constructor then
            // drops; for the bytes 68 69 00, length is 2, the chars are 'h', 'i', '\0', and the
            // result is "hi".
            var bytes = new byte[length + 1];
            for (int i = 0; i < length; ++i)
                bytes[i] = Marshal.ReadByte(intPtr, i);
            bytes[bytes.Length - 1] = 0;
            var charArray = Encoding.UTF8.GetChars(bytes);
            var str = new string(charArray, 0, charArray.Length - 1);
            return str;
        }

        /// <summary>
        /// The returned buffer belongs to the caller and must be released with FreeUnmanagedString,
        /// because AllocHGlobal memory is not collected.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        static IntPtr GetUnmanagedString(string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str);
            // One extra byte holds the terminator; "abc" gives 3 bytes and a 4-byte buffer, and
            // "é" gives 2 UTF-8 bytes and a 3-byte buffer.
            var unmanagedBytes = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, unmanagedBytes, bytes.Length);
            Marshal.WriteByte(unmanagedBytes, bytes.Length, 0);
            return unmanagedBytes;
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        static void FreeUnmanagedString(IntPtr unmanagedBytes)
        {
            Marshal.FreeHGlobal(unmanagedBytes);
        }

        /// <summary>
        /// Each string getter below returns a fresh managed copy, so the caller never keeps a
        /// reference to the native buffer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        public static string ErrorMessage(UInt64 handle)
        {
            return GetManagedString(AcFilters_ErrorMessage(handle));
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        public static string DevicePlatformName(UInt64 handle, uint device)
        {
            return GetManagedString(AcFilters_DevicePlatformName(handle, device));
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        public static string DevicePlatformVendor(UInt64 handle, uint device)
        {
            return GetManagedString(AcFilters_DevicePlatformVendor(handle, device));
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        public static string DevicePlatformVersion(UInt64 handle, uint device)
        {
            return GetManagedString(AcFilters_DevicePlatformVersion(handle, device));
        }


        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        public static string DeviceName(UInt64 handle, uint device)
        {
            return GetManagedString(AcFilters_DeviceName(handle, device));
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        public static string DeviceDriverVersion(UInt64 handle, uint device)
        {
            return GetManagedString(AcFilters_DeviceDriverVersion(handle, device));
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        public static string DeviceOpenClVersion(UInt64 handle, uint device)
        {
            return GetManagedString(AcFilters_DeviceOpenClVersion(handle, device));
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        public static void RegisterKernelDirectory(UInt64 handle, string path)
        {
            // The buffer is freed as soon as the native call returns, so it is valid only for the
            // duration of that call.
            var unmanagedPath = GetUnmanagedString(path);
            AcFilters_RegisterKernelDirectory(handle, unmanagedPath);
            FreeUnmanagedString(unmanagedPath);
        }

        /// <summary>
        /// Wraps the Action in a native-callable delegate that decodes each message first. The
        /// delegate is returned because the marshaled function pointer does not keep it alive; the
        /// caller must hold a reference for as long as the library may log.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        public static LogCallback SetLogCallback(UInt64 handle, Action<LogType, string> logCallback)
        {
            LogCallback callback = delegate(UInt64 context, LogType logType, IntPtr unmanagedMessage)
                {
                    var message = GetManagedString(unmanagedMessage);
                    
                    logCallback(logType, message);
                };

            // The context is always 0, and the wrapper ignores the context it is called back with.
            AcFilters_SetLogger(handle, 0, callback);

            return callback;
        }

        /// <summary>
        /// Both wrappers are returned in a tuple so the caller can keep them referenced while the
        /// native side may still call them; the context argument is ignored and passed as 0.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        public static Tuple<HasNextCallback, ReadNextCallback> RegisterInputCallbacks(UInt64 handle, 
            Func<uint, byte> hasNextFunc, 
            Action<uint, ScanLine> readNextFunc)
        {
            var callbacks = Tuple.Create<HasNextCallback, ReadNextCallback>(
                    delegate(UInt64 context, uint scanLineId)
                    {
                        return hasNextFunc(scanLineId);
                    },
                    delegate(UInt64 context, uint scanLineId, ScanLine scanLine)
                    {
                        readNextFunc(scanLineId, scanLine);
                    });

            AcFilters_RegisterInputCallbacks(handle, 0, callbacks.Item1, callbacks.Item2);

            return callbacks;
        }

        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        public static WriteNextCallback RegisterOutputCallbacks(UInt64 handle,
            Action<uint, ScanLine> writeNextFunc)
        {
            // Same lifetime rule as the input delegates: the returned delegate must stay
            // referenced while output can still be written.
            WriteNextCallback callback = delegate(UInt64 context, uint scanLineId, ScanLine scanLine)
                {
                    writeNextFunc(scanLineId, scanLine);
                };

            AcFilters_RegisterOutputCallbacks(handle, 0, callback);

            return callback;
        }

        /// <summary>
        /// Copies only the filter settings from the library defaults, so Type, LineSize, LineCount
        /// and MaximumRange keep whatever the caller had already set.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        public unsafe static void SetDefaultParameters(ref Parameters parameters)
        {
            // Allocates sizeof(Parameters), 40 bytes under Pack = 1, for the native call to fill.
            var unmanagedParameters = Marshal.AllocHGlobal(sizeof(Parameters));
            AcFilters_SetDefaultParameters(unmanagedParameters);

            // PtrToStructure makes a managed copy, so the unmanaged block can be freed afterwards.
            var p = (Parameters)Marshal.PtrToStructure(unmanagedParameters, typeof(Parameters));
            parameters.RunAmbiguityFilter = p.RunAmbiguityFilter;
            
            parameters.RunMixedPixelDetection = p.RunMixedPixelDetection;
            parameters.MixedPixelDetection_ThresholdDistanceDiff = p.MixedPixelDetection_ThresholdDistanceDiff;
            parameters.MixedPixelDetection_ThresholdF = p.MixedPixelDetection_ThresholdF;
            parameters.MixedPixelDetection_UseWfdFlags = p.MixedPixelDetection_UseWfdFlags;
            parameters.MixedPixelDetection_OverwriteSaturatedPoints = p.MixedPixelDetection_OverwriteSaturatedPoints;
            parameters.MixedPixelDetection_Outlier_Sigma = p.MixedPixelDetection_Outlier_Sigma;
            parameters.MixedPixelDetection_Dilate_MinimumNeighbourhoodPixels = p.MixedPixelDetection_Dilate_MinimumNeighbourhoodPixels;

            parameters.RunSmoothingFilter = p.RunSmoothingFilter;
            parameters.SmoothingFilter_FilterArtefactPoints = p.SmoothingFilter_FilterArtefactPoints;
            parameters.SmoothingFilter_FilterSaturatedPoints = p.SmoothingFilter_FilterSaturatedPoints;

            parameters.RunBumpFilter = p.RunBumpFilter;

            // Freed only after every field has been copied out of the managed copy p.
            Marshal.FreeHGlobal(unmanagedParameters);
        }

        /// <summary>
        /// Returns the library's statistics text as a managed copy of the native string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)
        ]
        public static string Statistics(UInt64 handle)
        {
            return GetManagedString(AcFilters_Statistics(handle));
        }
    }
}
