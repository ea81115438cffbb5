/*
 * Tests ScanControlState bit flags, one variant also requiring the Faulted bit to be clear.
 */
namespace Alrinor.Scanning.Control
{
    using System.Runtime.CompilerServices;

    public static class ScanControlStateExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckFlag(this ScanControlState state, ScanControlState flag)
        {
            // True only when every bit of flag is set, so a zero flag always passes.
            return ((state & flag) == flag);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckFlagAndNoError(this ScanControlState state, ScanControlState flags)
        {
            return (((state & ScanControlState.Faulted) == 0) && ((state & flags) == flags));
        }
    }
}
