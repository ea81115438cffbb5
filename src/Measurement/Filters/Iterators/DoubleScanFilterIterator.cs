/*
 * Pairs lines from two scan passes in lockstep and yields the first-pass line of each pair,
 * logging a warning under this instance's id when no pair was produced.
 */
using System.Collections.Generic;
using System.Diagnostics;


namespace Alrinor.Scanning.Measurement.Filters.Iterators
{
    public class DoubleScanFilterIterator
    {
        readonly int id;
        private static readonly TraceSource lg = new TraceSource("SCANSTORE");

        public DoubleScanFilterIterator(int id)
        {
            this.id = id;
        }

        public IEnumerable<IDecompressedLine> Run(IEnumerable<IDecompressedLine> firstPassLines, IEnumerable<IDecompressedLine> secondPassLines, ulong handle)
        {
            var lineCount = 0;
            var enumerator1 = firstPassLines.GetEnumerator();
            var enumerator2 = secondPassLines.GetEnumerator();
            // The loop stops at the end of the shorter sequence, so 5 first-pass and 3 second-pass
            // lines yield 3 lines. Because && short-circuits, the second enumerator is not
            // advanced once the first is exhausted.
            while (enumerator1.MoveNext() && enumerator2.MoveNext())
            {
                // Each element of both sequences must be an IP20DecompressedLine, or the cast
                // throws InvalidCastException while the caller enumerates.
                var decompressedData1 = (IP20DecompressedLine)enumerator1.Current;
                var decompressedData2 = (IP20DecompressedLine)enumerator2.Current;
                lineCount = lineCount + 1;
                yield return decompressedData1;
            }
            // Because Run is an iterator, this check runs only after the caller has enumerated to
            // the end.
            if (lineCount == 0)
            {
                lg.TraceEvent(TraceEventType.Warning, this.id, "Scan contains no valid point");
            }
        }
    }
}
