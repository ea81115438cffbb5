/*
 * Mutable value type for one scan point, holding a position, an intensity and a ScanPointStatus
 * bit set. Each boolean property masks Status with one flag and reads nothing else.
 */
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement.C10Format
{
    public struct HxScanPoint
    {
        /// <summary>
        /// These are public fields with no checks. Copies of the struct are independent, so changes
        /// to a copy do not reach the original.
        /// </summary>
        public float X;
        public float Y;
        public float Z;
        public float Intensity;
        public ScanPointStatus Status;

        public bool IsValid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (ScanPointStatus.Valid & Status) == 0; }
        }

        public bool IsTiltValid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (ScanPointStatus.TiltValid & Status) != 0; }
        }

        public bool FrontLine
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (ScanPointStatus.FrontLine & Status) != 0; }
        }

        public bool ScanBegin
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (ScanPointStatus.ScanBegin & Status) != 0; }
        }

        public bool ScanEnd
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (ScanPointStatus.ScanEnd & Status) != 0; }
        }
    }
}
