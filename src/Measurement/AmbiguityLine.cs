using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// This class represents a line, which is very similar to the lasers scan pattern.
    /// The points of a line are allowed to have ambiguities and there can be droped points. 
    /// </summary>
    [DebuggerDisplay("Idx={LineSpatialIndex} Sta={State} #El={NumberOfElevations} #Dep={_numLinesDependingOnThis}")]
    class AmbiguityLine : MixedPixelLine
    {
        /// <summary>
        /// Values follow declaration order. None equals Empty (0), so FirstPointTransfer and
        /// CurrentLineTransfer continue at 1 and 2 and equal ImportingUnfilteredLine and
        /// UnfilteredLineImported; a State value cannot tell these apart.
        /// </summary>
        internal enum States
        {
            Empty,
            ImportingUnfilteredLine,
            UnfilteredLineImported,
            MappingNoise,
            NoiseMappingDone,
            FilteringAmbiguity,
            AmbiguityFiltered,
            ClearingSky,
            SkyCleared,
            FilteringAmbiguity2,
            AmbiguityFiltered2,
            ClearingSky2,
            SkyCleared2,
            DependencyCountersDecreased,
            Exporting,
            Exported,
            // Named by FilterIterators' state helpers.
            None = Empty,
            FirstPointTransfer,
            CurrentLineTransfer
        }

        /// <summary>
        /// Exposed through DependencySpanProp so base-class code reads the per-type value; BumpLine
        /// uses 50.
        /// </summary>
        public const uint DependencySpan = 1;

        private States _state;


        /// <summary>
        /// Constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AmbiguityLine()
        {
            State = States.Empty;
        }

        /// <summary>
        /// Filters the middle line of a window of lines: every line of the window is imported and
        /// noise mapped, then the ambiguity and clear sky filters run twice over the window.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AmbiguityLine(List<IDecompressedLine> lines, int numAz, ScannerType scannerType, int maxRange) : this()
        {
            // This instance takes the middle slot at index Count / 2, and the others are fresh
            // lines. With 3 lines, this is index 1; with 4, it is index 2.
            var window = Enumerable.Range(0, lines.Count).Select(i => i == lines.Count / 2 ? this : new AmbiguityLine()).ToArray();
            ImportAndMapNoise(window, lines, scannerType);
            // Two passes, matching the FilteringAmbiguity2 and ClearingSky2 states. The
            // intermediate states are never set here.
            for (int pass = 0; pass < 2; ++pass)
            {
                MarvinFilter.AmbiguityFilter(window, LineSpatialIndex, (uint)numAz, scannerType, maxRange);
                MarvinFilter.ClearSky(window, LineSpatialIndex, (uint)numAz);
            }
            // Set only after both passes, so any exception leaves the state at Empty.
            State = States.SkyCleared2;
        }


        public override uint DependencySpanProp
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return DependencySpan;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IP20DecompressedLine Export()
        {
            // Monitor locks are reentrant, so the State accessors, which also lock this, cannot
            // deadlock when called inside.
            lock (this)
            {
                P20DecompressedLine decompressedLine = new P20DecompressedLine(_decompressedLine);

                // Bounded by the Intensity length; Ambiguity and Status must be at least that
                // long.
                for (int i = 0, tps = decompressedLine.Intensity.Length; i < tps; i++)
                    decompressedLine.Ambiguity[i] = Status[i].Evil;

                return decompressedLine;
            }
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Empty()
        {
            // The base reset runs outside this lock, so another thread can briefly see emptied
            // data with the old State.
            base.Empty();

            lock (this)
            {
                State = States.Empty;
            }
        }

        public States State
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                lock (this)
                {
                    return _state;
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                lock (this)
                {
                    _state = value;
                }
            }
        }
    }
}
