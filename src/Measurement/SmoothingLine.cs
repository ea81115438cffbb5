using System.Diagnostics;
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
                return new P20DecompressedLine(_decompressedLine)
                {
                    Range = (float[])RangeTmp.Clone()
                };
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Empty()
        {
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
