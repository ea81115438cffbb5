/*
 * Represents one line in a window-based smoothing pass over decompressed scan lines. The
 * parameterized constructor builds the window, runs import, noise mapping and one of two filters,
 * and ends in SmoothingDone. Export then copies out the smoothed ranges, and Empty resets the
 * line. State, Export and Empty lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement
{
    [DebuggerDisplay("Idx={LineSpatialIndex} Sta={State} #El={NumberOfElevations} #Dep={_numLinesDependingOnThis}")]
    class SmoothingLine : MixedPixelLine
    {
        public const uint DependencySpan = 50;

        internal enum States
        {
            Empty,
            ImportingUnfilteredLine,
            UnfilteredLineImported,
            MappingNoise,
            NoiseMappingDone,
            Smoothing,
            SmoothingDone,
            DependencyCountersDecreased,
            Exporting,
            Exported,
        };

        private States state;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SmoothingLine()
        {
            State = States.Empty;
        }

        /// <summary>
        /// Smooths the line numOfFrontLines into a window of lines, with numOfBackLines lines behind
        /// it: every line of the window is imported and noise mapped, then the gaussian spot size
        /// filter (gaussianSpotSizeFilter) or the adaptive smoothing runs over the window.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SmoothingLine(List<IDecompressedLine> lines, bool xAll, bool xAllInd, bool compensateDueToDilate, float angleDifferenceThreshold, ScannerType scannerType, int numAz, double angleSpacing, bool gaussianSpotSizeFilter, double gaussianSpotSizeParam, int numOfFrontLines, int numOfBackLines, double gaussianSpotSizeParamSigmaFactor) : this()
        {
            // Takes at most numOfFrontLines + 1 + numOfBackLines lines and puts this instance at
            // position numOfFrontLines, with fresh SmoothingLine objects everywhere else; with 2
            // front lines and 1 back line the window is [new, new, this, new]. If lines holds
            // numOfFrontLines items or fewer, this instance is not in the window at all.
            var window = lines.Take(numOfFrontLines + 1 + numOfBackLines).Select((l, i) => i == numOfFrontLines ? this : new SmoothingLine()).ToArray();
            ImportAndMapNoise(window, lines, scannerType);
            if (gaussianSpotSizeFilter)
            {
                MarvinFilter.GaussianFilterSpotSize(window, LineSpatialIndex, (uint)numAz, angleSpacing, gaussianSpotSizeParam, gaussianSpotSizeParamSigmaFactor, scannerType);
            }
            else
            {
                // Three flags, the angle threshold and the scanner type are packed into one tuple
                // for SmoothingAdaptive.
                MarvinFilter.SmoothingAdaptive(window, LineSpatialIndex, (uint)numAz, angleSpacing, Tuple.Create(xAll, xAllInd, compensateDueToDilate, angleDifferenceThreshold, scannerType));
            }
            State = States.SmoothingDone;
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
                // Builds the export from _decompressedLine but gives it a clone of RangeTmp as its
                // Range, so later changes to this line's working ranges do not reach the exported
                // line.
                return new P20DecompressedLine(_decompressedLine)
                {
                    Range = (float[])RangeTmp.Clone()
                };
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Empty()
        {
            // The base reset runs outside this instance's lock and only the state change is made
            // under it. State's setter takes the same lock again, which Monitor allows on the same
            // thread.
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
                    return state;
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                lock (this)
                {
                    state = value;
                }
            }
        }
    }
}
