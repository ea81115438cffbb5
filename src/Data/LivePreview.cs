/*
 * A preview message that adds scale factors, a progress fraction, time left and a coarse-scan flag
 * to the base preview; as a message contract, these values travel as message headers. Every
 * constructor sets both scales to 1.0 and sets CoarseScan, and the image-carrying ones pass
 * window, zoom, size and data to the base.
 */
using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;

namespace Alrinor.Scanning.Data
{
    [MessageContract]
    public class LivePreview : Preview
    {
        [MessageHeader]
        public double ScaleY { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        [MessageHeader]
        public double ScaleX { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        [MessageHeader]
        public double Percent0To1 { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        [MessageHeader]
        public TimeSpan TimeLeft { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
        [MessageHeader]
        public bool CoarseScan { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LivePreview()
        {
            // The chained assignment sets both scales to 1.0; without it they would stay at 0.
            ScaleX = ScaleY = 1.0;
            CoarseScan = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LivePreview(HxWindow wnd, double zoom, int width, int height, byte[] data)
            : base(wnd, zoom, width, height, data)
        {
            ScaleX = ScaleY = 1.0;
            CoarseScan = false;
        }
        /// <summary>
        /// Only this overload lets the caller set CoarseScan; the others leave it false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LivePreview(HxWindow wnd, double zoom, int width, int height, byte[] data, bool coarseScan)
            : base(wnd, zoom, width, height, data)
        {
            ScaleX = ScaleY = 1.0;
            CoarseScan = coarseScan;
        }
    }
}
