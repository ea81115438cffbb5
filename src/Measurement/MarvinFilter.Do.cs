/*
 * Hands scan lines to native filter routines. Each entry point pins its lines' arrays, copies
 * their addresses into interop structs and passes the filter delegate a pointer to those structs.
 * It unpins in a finally block even when the filter throws. The pointers are valid only during the
 * delegate call, since the structs are locals and the arrays are unpinned right after, so a filter
 * must not keep them.
 */
using System;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// The calls into the native Marvin filter: the lines' arrays are pinned for the call and handed
    /// over as FilterLineInterop (one line) or FilterLinesInterop (a window of lines).
    /// </summary>
    internal unsafe partial class MarvinFilter
    {
        /// <summary>
        /// Reads the address from each pinner, so it is called only between PinMembers and
        /// UnPinMembers; the struct holds those addresses and the elevation count, not a copy of
        /// the data.
        /// </summary>
        private static FilterLineInterop ToInterop(MixedPixelLine line)
        {
            return new FilterLineInterop
            {
                Azimuth = (float*)line.AzimuthPinner.AddrOfPinnedObject(),
                Elevation = (float*)line.ElevationPinner.AddrOfPinnedObject(),
                Range = (float*)line.RangePinner.AddrOfPinnedObject(),
                Intensity = (float*)line.IntensityPinner.AddrOfPinnedObject(),
                Noise = (float*)line.NoisePinner.AddrOfPinnedObject(),
                RangeTmp = (float*)line.RangeTmpPinner.AddrOfPinnedObject(),
                Nbmp = (short*)line.NbmpPinner.AddrOfPinnedObject(),
                X = (float*)line.XPinner.AddrOfPinnedObject(),
                Y = (float*)line.YPinner.AddrOfPinnedObject(),
                Z = (float*)line.ZPinner.AddrOfPinnedObject(),
                Variance = (float*)line.VariancePinner.AddrOfPinnedObject(),
                Nx = (float*)line.NxPinner.AddrOfPinnedObject(),
                Ny = (float*)line.NyPinner.AddrOfPinnedObject(),
                Nz = (float*)line.NzPinner.AddrOfPinnedObject(),
                Angle = (float*)line.AnglePinner.AddrOfPinnedObject(),
                Status = (MixedPixelPointStatus*)line.StatusPinner.AddrOfPinnedObject(),
                NumberOfElevations = line.NumberOfElevations
            };
        }

        /// <summary>Runs a single-line filter on the pinned line.</summary>
        private static void Do<T>(T line, Action<IntPtr> filter) where T : MixedPixelLine
        {
            line.PinMembers();
            try
            {
                var interop = ToInterop(line);
                // interop is a local on the stack, so taking its address needs no fixed statement;
                // the pointer ends with this frame.
                filter((IntPtr)(&interop));
            }
            finally
            {
                line.UnPinMembers();
            }
        }

        /// <summary>
        /// Runs a window filter on the line with spatial index lineNumberToBeFiltered and its
        /// neighbours; null slots (window edges) are passed as null pointers outside
        /// ValidColMin..ValidColMax.
        /// </summary>
        private static void Do<T>(T[] lines, uint lineNumberToBeFiltered, uint numAz, Action<IntPtr> filter) where T : MixedPixelLine
        {
            foreach (var line in lines)
            {
                line?.PinMembers();
            }
            try
            {
                var interops = new FilterLineInterop[lines.Length];
                var pointers = new FilterLineInterop*[lines.Length];
                // Index of the line to be filtered within the window; with no matching line it is
                // -1, and reading lines[current] below then throws while the finally still unpins.
                var current = Array.FindIndex(lines, l => l != null && l.LineSpatialIndex == lineNumberToBeFiltered);
                // Both arrays are fixed so the garbage collector cannot move them while native
                // code follows pointers[i], which point into interops.
                fixed (FilterLineInterop* first = interops)
                fixed (FilterLineInterop** linePointers = pointers)
                {
                    for (int i = 0; i < lines.Length; ++i)
                    {
                        // Null slots leave pointers[i] null and interops[i] zeroed.
                        if (lines[i] != null)
                        {
                            interops[i] = ToInterop(lines[i]);
                            pointers[i] = first + i;
                        }
                    }
                    // ValidColMin and ValidColMax are the first and last filled slots: for [null,
                    // A, B, C, null] filtering B they are 1 and 3, and CurColNb is 2.
                    var window = new FilterLinesInterop
                    {
                        Lines = linePointers,
                        NbLines = lines.Length,
                        ValidColMin = Array.FindIndex(lines, l => l != null),
                        ValidColMax = Array.FindLastIndex(lines, l => l != null),
                        HalfFilterSize = (int)numAz,
                        CurColNb = current,
                        ColSize = (int)lines[current].NumberOfElevations
                    };
                    filter((IntPtr)(&window));
                }
            }
            finally
            {
                foreach (var line in lines)
                {
                    line?.UnPinMembers();
                }
            }
        }

        /// <summary>Runs a two-line filter on the pinned lines of both passes.</summary>
        private static void DoDouble(DoubleScanMergerLine firstLine, DoubleScanMergerLine secondLine, Action<Tuple<IntPtr, IntPtr>> filter)
        {
            firstLine.PinMembers();
            secondLine.PinMembers();
            try
            {
                var first = ToInterop(firstLine);
                var second = ToInterop(secondLine);
                filter(Tuple.Create((IntPtr)(&first), (IntPtr)(&second)));
            }
            finally
            {
                // Unpinned in reverse order of pinning.
                secondLine.UnPinMembers();
                firstLine.UnPinMembers();
            }
        }
    }
}
