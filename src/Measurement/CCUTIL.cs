/*
 * Static extern bindings to functions exported by ccutil.dll, each returning an int;
 * CCU_ColorParms goes by reference, so native code can read it and write back into the caller's
 * struct.
 */
namespace Alrinor.Scanning.Measurement
{
    using System;
    using System.Runtime.InteropServices;

    public class CCUTIL
    {
        [DllImport("ccutil.dll")]
        public static extern int CCU_CalculateWhiteBalance(byte[] InBuffer, ushort PixelWidth, ushort Width, ushort xStart, ushort xEnd, ushort yStart, ushort yEnd, ref CCU_ColorParms ccuParams);
        /// <summary>
        /// The Colorize overloads differ only in buffer marshaling: byte arrays pass a pointer to
        /// their pinned contents, while IntPtr passes existing unmanaged memory.
        /// </summary>
        [DllImport("ccutil.dll", SetLastError=true)]
        public static extern int CCU_Colorize(byte[] InBuffer, byte[] OutBuffer, ushort PixelWidth, ushort Width, ushort Height, ref CCU_ColorParms ccuParams);
        [DllImport("ccutil.dll", SetLastError=true, CharSet=CharSet.Ansi)]
        public static extern int CCU_Colorize(IntPtr InBuffer, IntPtr OutBuffer, ushort PixelWidth, ushort Width, ushort Height, ref CCU_ColorParms cp);
        [DllImport("ccutil.dll")]
        public static extern int CCU_Colorize(byte[] InBuffer, IntPtr OutBuffer, ushort PixelWidth, ushort Width, ushort Height, ref CCU_ColorParms ccuParams);
        /// <summary>
        /// SetLastError lets callers read a failure code through Marshal.GetLastWin32Error after
        /// the call.
        /// </summary>
        [DllImport("ccutil.dll", SetLastError=true)]
        public static extern int CCU_DisplayBuffer(IntPtr hDC, byte[] Buffer, ushort XStart, ushort YStart, ushort XSize, ushort YSize, ushort XPan, ushort YPan, float Zoom, bool Color);
        [DllImport("ccutil.dll", SetLastError=true)]
        public static extern int CCU_FreeDisplay();
        [DllImport("ccutil.dll", SetLastError=true)]
        public static extern int CCU_InitDisplay();
        /// <summary>
        /// CharSet.Ansi marshals FileSpec as a single-byte ANSI string.
        /// </summary>
        [DllImport("ccutil.dll", CharSet=CharSet.Ansi)]
        public static extern int CCU_SaveBufferAsBMP_Color(string FileSpec, byte[] buffer, ushort xsize, ushort ysize, int flipvertical);
    }
}
