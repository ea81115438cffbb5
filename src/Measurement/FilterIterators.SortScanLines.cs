using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Alrinor.Scanning.Measurement
{
	// Filter-iterators and their utilities:
	public static partial class FilterIterators
	{
		// An iterator-filter that yields the lines in the order of the given spatial line indices:
		public static IEnumerable<IDecompressedLine> SortScanLines (IEnumerable<IDecompressedLine> scanLines, List<int> lineNumbers)
		{
			// Holds lines read ahead of their turn, keyed by spatial index; a second line with a
			// key already held makes Add throw.
			var dictionary = new Dictionary<int, IDecompressedLine> ();
			// One enumerator is shared across all requests, so the source is read only once.
			var lineEnum = scanLines.GetEnumerator ();
			bool isEof = false;
			IDecompressedLine line;
			//
			foreach (var ln in lineNumbers) {
				if (dictionary.TryGetValue (ln, out line)) {
					// A repeated request for the same index must then be met by a new line from
					// the source.
					dictionary.Remove (ln);
					yield return line;
				} else {
					bool isFound = false;
					// A requested index that never appears reads the source to its end, parking
					// every line, and is then skipped; after that, requests are served only from
					// the dictionary.
					while (!isFound && !isEof) {
						if (!lineEnum.MoveNext ()) {
							isEof = true;
						} else {
							line = lineEnum.Current;
							int li = line.LineSpatialIndex;
							//
							if (li == ln) {
								isFound = true;
								yield return line;
							} else {
								dictionary.Add (li, line);
							}
						}
					}
				}
			}
			// Lines that were never requested stay in the dictionary and are dropped.
			Tracer.TraceInformation ("SortScanLines finished");
		}

		// An iterator-filter that yields the lines in the order of their spatial line indices:
		public static IEnumerable<IDecompressedLine> SortScanLines (IEnumerable<IDecompressedLine> scanLines, int nrOfLines)
		{
			var dictionary = new Dictionary<int, IDecompressedLine> ();
			var lineEnum = scanLines.GetEnumerator ();
			bool isEof = false;
			IDecompressedLine line;
			//
			for (int ln=0; ln<nrOfLines; ln++) {
				if (dictionary.TryGetValue (ln, out line)) {
					dictionary.Remove (ln);
					yield return line;
				} else {
					bool isFound = false;
					while (!isFound && !isEof) {
						if (!lineEnum.MoveNext ()) {
							isEof = true;
						} else {
							line = lineEnum.Current;
							int li = line.LineSpatialIndex;
							//
							if (li == ln) {
								isFound = true;
								yield return line;
							} else {
								dictionary.Add (li, line);
							}
						}
					}
				}
			}
			Tracer.TraceInformation ("SortScanLines finished");
		}

		// An iterator-filter that makes adjacent lines of different faces adjacent in the input list:
		public static IEnumerable<IDecompressedLine> SortScanLines2 (IEnumerable<IDecompressedLine> scanLines)
		{
			var forwardQueue = new PriorityQueue<QueuedLine> ();
			var backwardQueue = new PriorityQueue<QueuedLine> ();
			//
			IDecompressedLine forwardLineOld = null;
			IDecompressedLine backwardLineOld = null;
			//
			foreach (var line in scanLines) {
				if (line.LineFace == Face.I) {
					forwardQueue.Enqueue (new QueuedLine (line));
					// Holding 100 lines before releasing one lets late lines overtake earlier ones
					// within that window, in the order the queue gives QueuedLine.
					if (forwardQueue.Count () > 100) {
						var forwardLine = forwardQueue.Dequeue ().Line;

						// Placeholders for the gap to the last line released from this stream come
						// before the line itself.
						foreach (var forwardLineSoFar in SortScanLines2_Yield_Forward_Lines (forwardLine, forwardLineOld)) {
							yield return forwardLineSoFar;
						}
						forwardLineOld = forwardLine;
						yield return forwardLine;
					}
				} else {
					backwardQueue.Enqueue (new QueuedLine (line));
					if (backwardQueue.Count () > 100) {
						var backwardLine = backwardQueue.Dequeue ().Line;

						foreach (var backwardLineSoFar in SortScanLines2_Yield_Forward_Lines (backwardLine, backwardLineOld)) {
							yield return backwardLineSoFar;
						}
						backwardLineOld = backwardLine;
						yield return backwardLine;
					}
				}
			}
			while (forwardQueue.Count () > 0) {
				var forwardLine = forwardQueue.Dequeue ().Line;
				//
				foreach (var forwardLineSoFar in SortScanLines2_Yield_Forward_Lines (forwardLine, forwardLineOld)) {
					yield return forwardLineSoFar;
				}
				forwardLineOld = forwardLine;
				yield return forwardLine;
			}
			while (backwardQueue.Count () > 0) {
				var backwardLine = backwardQueue.Dequeue ().Line;

				foreach (var backwardLineSoFar in SortScanLines2_Yield_Forward_Lines (backwardLine, backwardLineOld)) {
					yield return backwardLineSoFar;
				}
				backwardLineOld = backwardLine;
				yield return backwardLine;
			}
		}

		// Yield placeholder lines for the gap between the previous line and the current one:
		private static IEnumerable<IDecompressedLine> SortScanLines2_Yield_Forward_Lines (IDecompressedLine line, IDecompressedLine lineOld)
		{
			int n;
			bool isOkay;
			//
			if (lineOld != null) {
				n = line.LineIndex - lineOld.LineIndex;
				// An n of 1 means the lines are adjacent; zero, negative and gaps of 100 or more
				// get no placeholders.
				isOkay = 1 < n && n < 100;
			
				if (isOkay) {
					// Forward line:
					for (n = lineOld.LineIndex + 1; n < line.LineIndex; n += 1) {
						yield return CreateEmptyLine (line.NumElevations, line.NumReturns, line.LineFace, n);
					}
				}
			}
		}

		// An iterator-filter that orders the lines by their line index and fills small gaps:
		public static IEnumerable<IDecompressedLine> SortScanLines3 (IEnumerable<IDecompressedLine> scanLines)
		{
			IDecompressedLine lineOld = null;
			//
			foreach (var line in scanLines.OrderBy(ScanLineIndex)) {
				foreach (var lineSoFar in SortScanLines2_Yield_Forward_Lines (line, lineOld)) {
					yield return lineSoFar;
				}
				lineOld = line;
				yield return line;
			}
		}
	}
}
