/*
 * Tracks one mixed-pixel line's progress through a staged filter pipeline as a locked state value.
 * It exports the line with its range values taken from RangeTmp. Export, Empty and the State
 * property all lock on the instance, so a State read waits for an export or reset that is in
 * progress.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// This class represents a line, which is very similar to the lasers scan pattern.
    /// The points of a line are allowed to have ambiguities and there can be droped points. 
    /// </summary>
    [DebuggerDisplay("Idx={LineSpatialIndex} Sta={State} #El={NumberOfElevations} #Dep={_numLinesDependingOnThis}")]
    class BumpLine : MixedPixelLine
    {
        /// <summary>
        /// The members up to Exported name the pipeline stages in order. The members after None are
        /// extra names used by the iterator helpers.
        /// </summary>
        internal enum States
        {
            Empty,
            ImportingUnfilteredLine,
            UnfilteredLineImported,
            MappingNoise,
            NoiseMappingDone,
            Smoothing,
            SmoothingDone,
            CalculatingFirstDerivatives,
            FirstDerivativesCalculated,
            CalculatingFA,
            FACalculated,
            SmoothingFA,
            SmoothingFADone,
            FilteringBumps,
            BumpsFiltered,
            DependencyCountersDecreased,
            Exporting,
            Exported,
            // Named by FilterIterators' state helpers.
            None = Empty,
            /// <summary>
            /// Numbering continues from the alias: None is 0, so FirstPointTransfer through
            /// RightIsBorder take 1 to 5. They share those values with ImportingUnfilteredLine
            /// through Smoothing, so equality checks and ToString cannot tell the two sets apart.
            /// </summary>
            FirstPointTransfer,
            CurrentLineTransfer,
            NextLineTransfer,
            LeftIsBorder,
            RightIsBorder
        }

        public const uint DependencySpan = 50;

        private States _state;


        /// <summary>
        /// Constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BumpLine()
        {
            State = States.Empty;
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
            lock (this)
            {
                P20DecompressedLine decompressedLine = new P20DecompressedLine(_decompressedLine);
                // Cloning gives the exported line its own array, so later changes to RangeTmp on
                // this line do not reach it.
                decompressedLine.Range = (float[])RangeTmp.Clone();
                return decompressedLine;
            }
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Empty()
        {
            // The base reset finishes before the state becomes Empty. A reader that sees Empty
            // therefore finds the base data already cleared.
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
                // Empty sets State while it already holds this lock. Monitor locks are reentrant,
                // so this does not block.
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
