namespace Alrinor.Scanning.Measurement
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Alrinor.Scanning.Data;
    using Alrinor.Scanning.Mathematics;
    using System.Runtime.CompilerServices;
    using System.Diagnostics;

    /// <summary>
    /// Extension methods that filter, sort and complete decompressed scan lines.
    /// </summary>
    public static partial class FilterIterators
    {
        /// <summary>The trace source of the filter iterators.</summary>
        private static readonly TraceSource Trace = new TraceSource("FilterIterators");

        /// <summary>
        /// An extension method that applies a scale factor.
        /// </summary>
        /// <param name="unfilteredLines">An IEnumerable&lt;IDecompressedLine&gt; to act on.</param>
        /// <param name="correction">The correction.</param>
        /// <param name="isTargetScan">If it's target scan or not.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> ApplyScaleFactor(
            this IEnumerable<IDecompressedLine> unfilteredLines,
            EnvironmentalCorrection correction,
            bool isTargetScan)
        {
            // Ranges are replaced in place on the incoming line objects, only for indices below
            // NumPointInLine.
            foreach (var line in unfilteredLines)
            {
                for (int i = 0; i < line.NumPointInLine; ++i)
                {
                    var r = line.Range[i];
                    line.Range[i] = correction.CalculateRealRangeMeter(r, isTargetScan);
                }

                yield return line;
            }
        }

        /// <summary>
        /// An extension method that scan line.
        /// </summary>
        /// <param name="lines">An IEnumerable&lt;IDecompressedLine&gt; to act on.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> ProfilerScanCircles(this IEnumerable<IDecompressedLine> lines)
        {
            // Count() enumerates the whole source once before the main loop enumerates it again.
            // With an empty source nothing is yielded.
            if (lines.Count() == 0)
            {
                foreach (var line in lines)
                {
                    yield return line;
                }
                yield break;
            }

            // The first line sets the target look index that every later line is compared against,
            // and its face goes to all output lines.
            var firstLine = lines.First();
            var firstLineProfilerData = firstLine as ScanLineProfilerData;
            int azimuthIndex = 0;

            int currLineId = 0;
            // Line index of the input line the pending output line follows.
            int lastLineIndex = firstLine.LineIndex;
            var currLine = new P20DecompressedLine(firstLine.NumElevations, firstLine.NumReturns)
                        {
                            LineFace = firstLine.LineFace,
                            LineSpatialIndex = currLineId
                        };
            // Each output line starts with every point invalid. The same applies after every yield
            // below.
            currLine.MarkAllPointsInvalid();

            // Why azimuth index < 1 ==> azimuth index <= 1 Because in Scanning not all head rotation will be settled down.From the experiments, the next 2 lines are head settled down.
            foreach (var line in lines)
            {
                var profilerData = line as ScanLineProfilerData;
                // A line that is not profiler data, or that has a different target look index,
                // closes the current output line. The azimuth counter and the spatial index then
                // start again from zero.
                if (profilerData == null || profilerData.TargetLookIndex != firstLineProfilerData.TargetLookIndex)
                {
                    // might happen if aborted
                    yield return currLine;
                    azimuthIndex = 0;
                    currLineId = 0;
                    lastLineIndex = line.LineIndex;
                    currLine = new P20DecompressedLine(line.NumElevations, line.NumReturns)
                            {
                                LineFace = firstLine.LineFace,
                                LineSpatialIndex = 0
                            };
                    currLine.MarkAllPointsInvalid();
                }
                else if (azimuthIndex <= 1)
                {
                    // Rotation Unit still moving towards target position ==> first 2 lines to be ignored
                    azimuthIndex++;
                }
                else if (profilerData.CurrentLookIndex == profilerData.TargetLookIndex && (profilerData.StatusFlags & (ushort)ScannedPointStatusFlags.Dummy) == 0)
                {
                    // A second settled line with the same LineIndex as the pending output line is
                    // skipped, so each line index is emitted at most once in a row.
                    if (lastLineIndex == line.LineIndex)
                    {
                        // line already processed for this spatial line
                        continue;
                    }

                    // line reached its target position: the output line carries its points
                    lastLineIndex = line.LineIndex;
                    currLine = new P20DecompressedLine(profilerData) { LineFace = firstLine.LineFace, LineSpatialIndex = currLineId };
                    if (currLineId == 0)
                    {
                        // first line being yielded gets original line number
                        currLine.LineSpatialIndex = line.LineIndex;
                        currLine.FaceIndex = 0;
                    }
                    yield return currLine;
                    azimuthIndex = 0;
                    currLineId++;
                    currLine = new P20DecompressedLine(line.NumElevations, line.NumReturns)
                                {
                                    LineFace = firstLine.LineFace,
                                    LineSpatialIndex = currLineId
                                };
                    currLine.MarkAllPointsInvalid();
                }
            }
        }

        /// <summary>
        /// An extension method that ambiguities filter.
        /// </summary>
        /// <param name="unfilteredLines">An IEnumerable&lt;IDecompressedLine&gt; to act on.</param>
        /// <param name="numAz">Number of AZs.</param>
        /// <param name="scannerType">Type of the scanner.</param>
        /// <param name="maxRange">The maximum range.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> AmbiguityFilter(
            this IEnumerable<IDecompressedLine> unfilteredLines,
            int numAz,
            ScannerType scannerType,
            int maxRange)
        {
            // Windows of 2 + numAz consecutive lines that start every second line. With numAz = 3,
            // the windows hold lines 0–4, 2–6, 4–8 and so on, so neighbouring windows share three
            // lines. Near the end of the source, Rx also emits shorter trailing windows.
            var sets = unfilteredLines.ToObservable<IDecompressedLine>().Buffer(2 + numAz, 2);
            // Each window becomes one AmbiguityLine. Null results are dropped, and every other
            // result is passed on whatever its State is.
            var results = sets.Select(set => new AmbiguityLine(set.ToList(), numAz, scannerType, maxRange)).ToEnumerable().Where(IsAmbiguityLineNotNull).Select(line => line.Export());
            return results;
        }

        /// <summary>
        /// An extension method that profiler filter.
        /// </summary>
        /// <param name="unfilteredCircles">An IEnumerable&lt;IDecompressedLine&gt; to act on.</param>
        /// <param name="filterConfiguration">Filter configuration setting.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> ProfilerFilter(this IEnumerable<IDecompressedLine> unfilteredCircles, Tuple<bool, bool> filterConfiguration)
        {
            foreach (var circleLine in unfilteredCircles)
            {
                // The cast assumes every incoming line is a P20DecompressedLine.
                var lineToFilter = circleLine as P20DecompressedLine;
                // Item1 enables the saturation check and Item2 enables the WFD flag check. Both
                // mark points on the same line in place.
                if (filterConfiguration.Item1)
                {
                    lineToFilter.FilterMarkSaturatedPoints();
                }

                if (filterConfiguration.Item2)
                {
                    lineToFilter.FilterMarkWfdFlaggedPoints();
                }

                yield return lineToFilter;
            }
        }

        /// <summary>
        /// An extension method that sorts the scan lines based on line number.
        /// </summary>
        /// <param name="scanLines">A file containing the scan lines to sort.</param>
        /// <param name="lineNumbers">The line numbers in order they should be put in.</param>
        /// <returns>Return The IEnumerable containing the sorted scanlines.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> SortScanLines(this IEnumerable<IDecompressedLine> scanLines, List<int> lineNumbers)
        {
            // Buffers the whole input. Each match is removed, so a number listed twice yields two
            // different lines with that number if both exist.
            var linesList = scanLines.ToList<IDecompressedLine>();
            foreach (var lineNumber in lineNumbers)
            {
                var lineIndex = linesList.FindIndex(line => line.LineSpatialIndex == lineNumber);
                // Requested numbers with no matching line are skipped without a placeholder.
                if (lineIndex < 0)
                {
                    continue;
                }
                var line = linesList[lineIndex];
                linesList.RemoveAt(lineIndex);
                yield return line;
                
            }
        }

        /// <summary>
        /// An extension method that sorts the scan lines based on line number.
        /// </summary>
        /// <param name="scanLines">A file containing the scan lines to sort.</param>
        /// <param name="nrOfLines">A number of lines to sort, starting from 0 to nrOfLines.</param>
        /// <returns>Return The IEnumerable containing the sorted scanlines.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> SortScanLines(this IEnumerable<IDecompressedLine> scanLines, int nrOfLines)
        {
            // Only numbers 0 to nrOfLines - 1 are emitted, one line per number, taking the first
            // match. Duplicates and out-of-range lines are dropped.
            var linesList = scanLines.ToList<IDecompressedLine>();
            for (var lineNumber = 0; lineNumber < nrOfLines; lineNumber++)
            {
                var line = linesList.FirstOrDefault(l => l.LineSpatialIndex == lineNumber);
                if (null != line)
                {
                    yield return line;
                }
            }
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
                    // Each face holds at most 100 lines back, so reordering reaches only that far;
                    // a line arriving after a later one of its face has already been yielded comes
                    // out behind it.
                    if (forwardQueue.Count () > 100) {
                        var forwardLine = forwardQueue.Dequeue ().Line;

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
                // Gaps are filled only for 2 to 99 apart: indices 10 and 13 give placeholders 11
                // and 12, while a step of 100 or more, or a backward step, gets none.
                n = line.LineIndex - lineOld.LineIndex;
                isOkay = 1 < n && n < 100;

                if (isOkay) {
                    // Forward line:
                    for (n = lineOld.LineIndex + 1; n < line.LineIndex; n += 1) {
                        // The placeholder copies the elevation count, return count and face of the
                        // line that follows it.
                        yield return new P20DecompressedInvalidLine (line.NumElevations, line.NumReturns, n) { LineFace = line.LineFace };
                    }
                }
            }
        }

        // An iterator-filter that orders the lines by their line index and fills small gaps:
        public static IEnumerable<IDecompressedLine> SortScanLines3 (IEnumerable<IDecompressedLine> scanLines)
        {
            IDecompressedLine lineOld = null;
            //
            foreach (var line in scanLines.OrderBy(GetLineIndex)) {
                foreach (var lineSoFar in SortScanLines2_Yield_Forward_Lines (line, lineOld)) {
                    yield return lineSoFar;
                }
                lineOld = line;
                yield return line;
            }
        }

        /// <summary>
        /// Make sure the lines are ordered, expects packages coming in a sliding fashion  with the 
        /// first(!) point of the package containing the lineno
        ///   also note that the original lineno is preserved in the filling empty lines, unlike with the simple
        /// FillScanLines sort and fill
        /// </summary>
        /// <param name="scanLines">A file containing the scan lines to sort.</param>
        /// <returns>Return The IEnumerable containing the sorted and filled scanlines.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> SlidingWindowSortAndFillMissingScanLines(
         this IEnumerable<IDecompressedLine> scanLines)
        {
            // Holds one line back until a higher number arrives. For example, with 4 held and then
            // 7 arriving, it yields 4, empty 5 and empty 6, and then holds 7.
            int previousNum = -1;
            var previousLin = (IDecompressedLine)null;
            foreach (var line in scanLines)
            {
                // The first line is only remembered here, and it is yielded once a later line
                // moves past it or at the end.
                if (null == previousLin)
                {
                    previousNum = line.LineSpatialIndex;
                    previousLin = line;
                    continue;
                }
                var number = line.LineSpatialIndex;
                /////added correction to special case: if two adjacent packages are registered with same number, include both of them
                if (number > previousNum
                   || (line.NumPointInLine != previousLin.NumPointInLine && number == previousNum
                   ))
                {
                    // The held line is yielded at fillup == previousNum, and every number after it
                    // up to the new number gets an all-invalid line sized like the held line.
                    for (int fillup = previousNum; fillup < number; fillup++)
                    {
                        if (fillup == previousNum)
                        {
                            yield return previousLin;
                        }
                        else
                        {
                            yield return CreateEmptyCIgnoreLine(previousLin.NumElevations, previousLin.NumReturns, fillup);
                        }
                    }
                    // For the same number with a different point count, the loop above runs zero
                    // times. The new line is emitted right away and the earlier line stays held,
                    // so both come out.
                    if (line.NumPointInLine != previousLin.NumPointInLine && number == previousNum)
                    {   /// continue the special case again. it can happen an, if for example the line had to be copied to achieve the scanner speed or anything else
                        yield return line;
                    }
                    else
                    {
                        previousLin = line;
                        previousNum = line.LineSpatialIndex;
                    }
                }
                else
                {
                    // Lines numbered below the held line, or equal to it with the same point
                    // count, are dropped.
                    Debug.WriteLine("InlineSorter: ignoring " + line.LineSpatialIndex + " while waiting for " + previousNum);
                }
            }
            // Flushes the held line, which the loop itself never emits.
            if (null != previousLin)
            {
                yield return previousLin;
            }
        }

        /// <summary>
        /// Implicitly fill up missing scanlines in the sequence of data.
        /// Corrects wrong number of azimuths in between.
        /// </summary>
        /// <param name="scanLines">An IEnumerable&lt;IDecompressedLine&gt; to act on.</param>
        /// <returns>Return the IEnumerable&lt;IDecompressedLine&gt; to act on.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> SimpleSortAndFillMissingScanLines(
            this IEnumerable<IDecompressedLine> scanLines)
        {
            // Buffers the whole input. The output keeps input order, with gaps filled with
            // all-invalid lines sized like the following line. For example, with 3 followed by 6,
            // it yields 3, empty 4, empty 5 and then 6.
            var linesList = scanLines.ToList<IDecompressedLine>();
            for (int i = 1; i < linesList.Count; i++)
            {
                IDecompressedLine previousLine = linesList[i - 1];
                IDecompressedLine currentLine = linesList[i];

                // insert line with filled range = 0 and filled intensity = max. int value if missing line
                { // add stub to satisfy code analysis
                    // This block only writes debug output and does not change any line.
                    if (0 != currentLine.Range.Length)
                    {
                        var expRanges = currentLine.Range.Count(r => r != MathConstants.NullReminderInMeter);
                        var existRanges = currentLine.Range.Count(r => r == MathConstants.NullReminderInMeter);
                        Debug.WriteLineIf(existRanges != expRanges, "line " + i + " unexpected " + existRanges + " with expted ranges " + expRanges);
                    }
                } // end stub for code analysis 

                while (previousLine.LineSpatialIndex + 1 < currentLine.LineSpatialIndex)
                {
                    yield return previousLine;
                    previousLine = CreateEmptyCIgnoreLine(currentLine.NumElevations, currentLine.NumReturns, previousLine.LineSpatialIndex + 1);
                }
                yield return previousLine;
                // On a duplicate number, the next line takes the place of the line already yielded
                // and the list is re-scanned at that position, so both duplicates are emitted in
                // order.
                if (previousLine.LineSpatialIndex == currentLine.LineSpatialIndex)
                {
                    linesList[i - 1] = linesList[i];
                    linesList.RemoveAt(i);
                    i--;
                }
            }
            // The loop only yields predecessors, so the last line is yielded here.
            if (linesList.Count > 0)
            {
                yield return linesList[linesList.Count - 1];
            }
        }

        /// <summary>
        /// Creates an empty dummy line.
        /// </summary>
        /// <param name="numAzi">Number of azimuths, to be filled.</param>
        /// <param name="fillLineNr">Line number to be used for the empty dummy line.</param>
        /// <returns>An IDecompressedLine which is empty.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IDecompressedLine CreateEmptyCIgnoreLine(int numElevations, int numReturns, int fillLineNr)
        {
            // Only the line number and point count are set. All points are marked invalid.
            P20DecompressedLine ciLine = new P20DecompressedLine(numElevations, numReturns) { LineSpatialIndex = fillLineNr };
            ciLine.MarkAllPointsInvalid();
            return ciLine;
        }

        /// <summary>
        /// Creates a dummy line with all points marked invalid.
        /// </summary>
        /// <param name="lineNumber">Line number of the dummy line.</param>
        /// <param name="maxIndex">Number of points of the dummy line.</param>
        /// <param name="face">Face of the dummy line.</param>
        /// <param name="spatialIndex">Spatial index of the dummy line.</param>
        /// <returns>An IDecompressedLine with all points invalid.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IDecompressedLine CreateDummyLine(int lineNumber, int numElevations, int numReturns, Face face)
        {
            // Unlike CreateEmptyCIgnoreLine, this copies the face from the line it stands in for.
            P20DecompressedLine dummyLine = new P20DecompressedLine(numElevations, numReturns) { LineFace = face, LineSpatialIndex = lineNumber };
            dummyLine.MarkAllPointsInvalid();
            return dummyLine;
        }

        /// <summary>
        /// An extension method that invalid point remover.
        /// </summary>
        /// <param name="unfilteredLines">An IEnumerable&lt;IDecompressedLine&gt; to act on.</param>
        /// <param name="numAz">Number of azs.</param>
        /// <param name="filterOutSaturatedPoints">If we should filter out saturated points or not.</param>
        /// <param name="filterOutWfdFlaggedPoints">If we should filter out wfd flag points or not.</param>
        /// <param name="filterOutSwMixedPixelPoints">If we should filter out sw mixed pixel points or not.</param>
        /// <param name="filterOutAmbiguityPoints">If we should filter out ambiguity points or not.</param>
        /// <param name="scanningScannerType">Type of the scanning scanner.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> BufferedInvalidPointRemover(
            this IEnumerable<IDecompressedLine> unfilteredLines,
            uint numAz, 
            bool filterOutSaturatedPoints,
            bool filterOutWfdFlaggedPoints,
            bool filterOutSwMixedPixelPoints,
            bool filterOutAmbiguityPoints,
            ScannerType scanningScannerType)
        {
            // Same marking as InvalidPointRemover, but run on up to 10 lines at once. Output keeps
            // input order.
            return unfilteredLines.BufferedParallelIterator(10, (line) =>
            {
                var p20Line = (IP20DecompressedLine)line;
                var wfdPoints = WfdFlags(p20Line, scanningScannerType);
                // make all zero intensity points negative
                if (scanningScannerType == ScannerType.ScanStationP16)
                {
                    for (var idx = 0; idx < line.NumPointInLine; idx++)
                    {
                        if (0 == line.Intensity[idx])
                        {
                            // A negative intensity is the invalid-point marker checked elsewhere,
                            // for example by IsIntensityNotNegative.
                            line.Intensity[idx] = -0.1F;
                        }
                    }
                }

                if (filterOutSaturatedPoints)
                {
                    // make all saturated points negative
                    for (var idx = 0; idx < line.NumPointInLine; idx++)
                    {
                        if (p20Line.ADCOverflow[idx])
                        {
                            line.Intensity[idx] = -0.1F;
                        }
                    }
                }

                if (filterOutWfdFlaggedPoints)
                {
                    // make all WFD flags points negative
                    for (var idx = 0; idx < line.NumPointInLine; idx++)
                    {
                        if (wfdPoints[idx])
                        {
                            line.Intensity[idx] = -0.1F;
                        }
                    }
                }

                if (filterOutSwMixedPixelPoints)
                {
                    // make all SW mixed pixel points negative
                    for (var idx = 0; idx < line.NumPointInLine; idx++)
                    {
                        if (p20Line.MixedPixelFilterResult[idx])
                        {
                            line.Intensity[idx] = -0.1F;
                        }
                    }
                }

                if (filterOutAmbiguityPoints)
                {
                    // make all ambiguity points negative
                    for (var idx = 0; idx < line.NumPointInLine; idx++)
                    {
                        if (p20Line.Ambiguity[idx])
                        {
                            line.Intensity[idx] = -0.1F;
                        }
                    }
                }

                return line;
            });
        }

        /// <summary>
        /// The WFD flags of a line, which the scanner family carries in another artifact array:
        /// ArtifactSNR on the P20 family, ArtifactDistanceOrMixedPixel otherwise.
        /// </summary>
        private static bool[] WfdFlags(IP20DecompressedLine line, ScannerType scannerType)
        {
            return MarvinFilter.ScanningScannerTypeToMarvinFilterScanningType(scannerType) == MarvinFilter.ScannerFamily.P20Family ? line.ArtifactSNR : line.ArtifactDistanceOrMixedPixel;
        }

        /// <summary>
        /// An extension method that invalid point remover.
        /// </summary>
        /// <param name="unfilteredLines">An IEnumerable&lt;IDecompressedLine&gt; to act on.</param>
        /// <param name="numAz">Number of azs.</param>
        /// <param name="filterOutSaturatedPoints">If we should filter out saturated points or not.</param>
        /// <param name="filterOutWfdFlaggedPoints">If we should filter out wfd flag points or not.</param>
        /// <param name="filterOutSwMixedPixelPoints">If we should filter out sw mixed pixel points or not.</param>
        /// <param name="filterOutAmbiguityPoints">If we should filter out ambiguity points or not.</param>
        /// <param name="scanningScannerType">Type of the scanning scanner.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> InvalidPointRemover(
            this IEnumerable<IDecompressedLine> unfilteredLines,
            uint numAz,
            bool filterOutSaturatedPoints,
            bool filterOutWfdFlaggedPoints,
            bool filterOutSwMixedPixelPoints,
            bool filterOutAmbiguityPoints,
            ScannerType scanningScannerType)
        {
            // Marks invalid points in place by setting their intensity to -0.1, on one line at a
            // time. numAz is not read.
            foreach (var line in unfilteredLines)
            {
                var p20Line = (IP20DecompressedLine)line;
                var wfdPoints = WfdFlags(p20Line, scanningScannerType);
                // make all zero intensity points negative
                if (scanningScannerType == ScannerType.ScanStationP16)
                {
                    for (var idx = 0; idx < line.NumPointInLine; idx++)
                    {
                        if (0 == line.Intensity[idx])
                        {
                            line.Intensity[idx] = -0.1F;
                        }
                    }
                }

                if (filterOutSaturatedPoints)
                {
                    // make all saturated points negative
                    for (var idx = 0; idx < line.NumPointInLine; idx++)
                    {
                        if (p20Line.ADCOverflow[idx])
                        {
                            line.Intensity[idx] = -0.1F;
                        }
                    }
                }

                if (filterOutWfdFlaggedPoints)
                {
                    // make all WFD flags points negative
                    for (var idx = 0; idx < line.NumPointInLine; idx++)
                    {
                        if (wfdPoints[idx])
                        {
                            line.Intensity[idx] = -0.1F;
                        }
                    }
                }

                if (filterOutSwMixedPixelPoints)
                {
                    // make all SW mixed pixel points negative
                    for (var idx = 0; idx < line.NumPointInLine; idx++)
                    {
                        if (p20Line.MixedPixelFilterResult[idx])
                        {
                            line.Intensity[idx] = -0.1F;
                        }
                    }
                }

                if (filterOutAmbiguityPoints)
                {
                    // make all ambiguity points negative
                    for (var idx = 0; idx < line.NumPointInLine; idx++)
                    {
                        if (p20Line.Ambiguity[idx])
                        {
                            line.Intensity[idx] = -0.1F;
                        }
                    }
                }

                yield return line;
            }
        }

        /// <summary>
        /// An extension method that bump filter.
        /// </summary>
        /// <param name="unfilteredLines">An IEnumerable&lt;IDecompressedLine&gt; to act on.</param>
        /// <param name="numAz">Number of azs.</param>
        /// <param name="angleSpacing">The angle spacing.</param>
        /// <param name="scannerType">Type of the scanner.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> BumpFilter(
            this IEnumerable<IDecompressedLine> unfilteredLines, int numAz, double angleSpacing, ScannerType scannerType)
        {
            // The same filter as IterateFilterP20BumpLines.
            return IterateFilterP20BumpLines(unfilteredLines, numAz, angleSpacing, scannerType);
        }

        /// <summary>
        /// An extension method that buffered parallel iterator.
        /// </summary>
        /// <typeparam name="Source">Type of the source.</typeparam>
        /// <typeparam name="Result">Type of the result.</typeparam>
        /// <param name="source">Source for the.</param>
        /// <param name="bufferSize">Size of the buffer.</param>
        /// <param name="conversion">The conversion.</param>
        /// <returns>Return IEnumerable&lt;Result&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<Result> BufferedParallelIterator<Source, Result>(this IEnumerable<Source> source, uint bufferSize, Func<Source, Result> conversion)
        {
            Queue<Task<Tuple<Result, Exception>>> queue = new Queue<Task<Tuple<Result, Exception>>>();
            var enumerator = source.GetEnumerator();
            while (true)
            {
                // Top up the queue before waiting, so that bufferSize conversions stay in flight
                // while the oldest one is being awaited.
                while (queue.Count < bufferSize)
                {
                    Source input = default(Source);
                    try
                    {
                        // retrieve new input
                        if (!enumerator.MoveNext())
                        {
                            break;
                        }
                        input = enumerator.Current;
                    }
                    catch (InvalidOperationException)
                    {
                        // finish when retrieval was not possible
                        break;
                    }
                    Task<Tuple<Result, Exception>> task;
                    task = Task.Factory.StartNew((s) =>
                    {
                        // Exceptions are captured in the tuple instead of faulting the task, so
                        // they can be rethrown in order on the consuming thread.
                        try
                        {
                            Result res = conversion((Source)s);
                            return Tuple.Create(res, default(Exception));
                        }
                        catch (Exception ex)
                        {
                            return Tuple.Create(default(Result), ex);
                        }
                    }, input);
                    queue.Enqueue(task);
                }
                // Reaching an empty queue after the top-up means the input is exhausted and every
                // result has been yielded.
                if (queue.Count > 0)
                {
                    var task = queue.Dequeue();
                    Debug.Assert(task != null);

                    // Blocks until the oldest task finishes. Tasks queued behind it keep running
                    // meanwhile.
                    var result = task.Result;
                    if (result.Item2 == null)
                    {
                        yield return result.Item1;
                    }
                    else
                    { 
                        // Split with a count of 31 puts everything past the 30th separator into
                        // the last element. Only the first 30 pieces are joined, so the message
                        // carries at most 30 pieces of the stack trace. A "\r\n" ending gives an
                        // empty piece, and that piece counts toward the 30.
                        const int STACK_TRACE_LINE_LIMIT = 30;
                        string[] stackLines = result.Item2.StackTrace.Split(new char[] { '\n', '\r' }, STACK_TRACE_LINE_LIMIT + 1);
                        var stackStr = string.Join(Environment.NewLine, stackLines, 0, Math.Min(STACK_TRACE_LINE_LIMIT, stackLines.Length));

                        var asyncExceptionInfo = string.Format("BufferedParallelIterator<{0}, {1}> asynchronous task exception occurred: {2}\r\n{3}",
                            typeof(Source).Name,
                            typeof(Result).Name,
                            result.Item2.Message,
                            stackStr);
                        // The original exception stays as InnerException. Tasks still queued are
                        // not awaited once this throws.
                        throw new Exception(asyncExceptionInfo, result.Item2);
                    }
                    
                }
                else
                {
                    yield break;
                }
            }
        }

        /// <summary>
        /// An extension method that trace filter lines.
        /// </summary>
        /// <param name="unfilteredLines">An IEnumerable&lt;IDecompressedLine&gt; to act on.</param>
        /// <param name="filterConfiguration">Filter configuration setting.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> TraceFilterLines(this IEnumerable<IDecompressedLine> unfilteredLines, Tuple<bool, bool, bool, int> filterConfiguration)
        {
            // Item1 enables the saturation check, Item2 the WFD flags and Item3 the software mixed
            // pixel flag. A point can be marked by more than one check, but it still ends up at
            // -0.1.
            foreach (var line in unfilteredLines)
            {
                var p20Line = (IP20DecompressedLine)line;
                var wfdPoints = p20Line.ArtifactSNR;
                if (filterConfiguration.Item1)
                {
                    for (var idx = 0; idx < line.NumPointInLine; idx++)
                    {
                        if (p20Line.ADCOverflow[idx])
                        {
                            line.Intensity[idx] = -0.1F;
                        }
                    }
                }

                if (filterConfiguration.Item2)
                {
                    for (var idx = 0; idx < line.NumPointInLine; idx++)
                    {
                        if (wfdPoints[idx])
                        {
                            line.Intensity[idx] = -0.1F;
                        }
                    }
                }

                if (filterConfiguration.Item3)
                {
                    for (var idx = 0; idx < line.NumPointInLine; idx++)
                    {
                        if (p20Line.MixedPixelFilterResult[idx])
                        {
                            line.Intensity[idx] = -0.1F;
                        }
                    }
                }

                // Item4 is a maximum range, and points beyond it are marked invalid. A value of 0
                // or less turns this check off.
                if (filterConfiguration.Item4 > 0)
                {
                    for (var idx = 0; idx < line.NumPointInLine; idx++)
                    {
                        if (line.Range[idx] > filterConfiguration.Item4)
                        {
                            line.Intensity[idx] = -0.1F;
                        }
                    }
                }

                yield return line;
            }
        }

        /// <summary>
        /// An extension method that cancellation dummy scan line generator.
        /// </summary>
        /// <param name="lines">The lines to act on.</param>
        /// <param name="span">The span between the scans.</param>
        /// <param name="maxLineNumber">The maximum line number.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> CancellationDummyScanLineGenerator(this IEnumerable<IDecompressedLine> lines, int span, int maxLineNumber)
        {
            int prev = -1;
            // Sorting buffers the whole input. Dummies are only inserted for line numbers that are
            // multiples of span and no greater than maxLineNumber.
            foreach (var line in lines.OrderBy(GetLineIndex))
            {
                for (int cand = prev + 1; cand < line.LineIndex; ++cand)
                {
                    if (0 == (cand % span) && cand <= maxLineNumber)
                    {
                        yield return CreateDummyLine(cand, line.NumElevations, line.NumReturns, line.LineFace);
                    }
                }
                prev = line.LineIndex;
                yield return line;
            }
            // The trailing dummies copy point count and face from the first line of the unsorted
            // source, which is enumerated again for each dummy.
            for (int cand = prev + 1; cand <= maxLineNumber; ++cand)
            {
                if (0 == (cand % span))
                {
                    yield return CreateDummyLine(cand, lines.First().NumElevations, lines.First().NumReturns, lines.First().LineFace);
                }
            }
        }

        /// <summary>
        /// An extension method that cancellation dummy scan line generator sorted.
        /// </summary>
        /// <param name="lines">The lines to act on.</param>
        /// <param name="maxLineNumber">The maximum line number.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> CancellationDummyScanLineGeneratorSorted(this IEnumerable<IDecompressedLine> lines, int maxLineNumber)
        {
            // The first line for each index up to maxLineNumber is kept. Later duplicates and
            // higher indices are dropped.
            HashSet<int> lineNumberSet = new HashSet<int>();
            foreach (var line in lines)
            {
                if (line.LineIndex <= maxLineNumber)
                {
                    if (false == lineNumberSet.Contains(line.LineIndex))
                    {
                        lineNumberSet.Add(line.LineIndex);
                        yield return line;
                    }
                }
            }
            // Dummies fill indices from 1 up to maxLineNumber, so a missing index 0 is not filled.
            // They are emitted after all real lines, not in order.
            for (int linenumber = 1; linenumber <= maxLineNumber; ++linenumber)
            {
                if (false == lineNumberSet.Contains(linenumber))
                {
                    yield return CreateDummyLine(linenumber, lines.First().NumElevations, lines.First().NumReturns, lines.First().LineFace);
                }
            }

        }

        /// <summary>
        /// An extension method that cancellation dummy scan line remover.
        /// </summary>
        /// <param name="lines">The lines to act on.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> CancellationDummyScanLineRemover(this IEnumerable<IDecompressedLine> lines)
        {
            foreach (var line in lines)
            {
                // Lines with no points are dropped.
                if (0 < line.NumPointInLine)
                {
                    yield return line;
                }
            }
        }

        /// <summary>
        /// An extension method that mixed pixel filter.
        /// </summary>
        /// <param name="unfilteredLines">An IEnumerable&lt;IDecompressedLine&gt; to act on.</param>
        /// <param name="filterConfiguration">Filter configuration setting.</param>
        /// <param name="numAz">Number of azs.</param>
        /// <param name="angleSpacing">The angle spacing.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> MixedPixelFilter(
            this IEnumerable<IDecompressedLine> unfilteredLines, 
            Tuple<bool, bool, double, ScannerType> filterConfiguration, 
            int numAz, 
            double angleSpacing)
        {
            // The same filter as ToMixedPixelLineIterator.
            return unfilteredLines.ToMixedPixelLineIterator(filterConfiguration, numAz, angleSpacing);
        }

        /// <summary>
        /// An extension method that thinning filter.
        /// </summary>
        /// <param name="unfilteredLines">An IEnumerable&lt;IDecompressedLine&gt; to act on.</param>
        /// <param name="targetResolutionInMillimeter">The target resolution in millimeter.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> ThinningFilter(
            this IEnumerable<IDecompressedLine> unfilteredLines, 
            float targetResolutionInMillimeter)
        {
            // Millimetres to metres, for example 5 mm becomes 0.005 m, which is the cube edge used
            // below.
            double targetResolutionInMeter = targetResolutionInMillimeter * 0.001;
            // This set is shared by every line, under a lock. The first point to land in a cube
            // claims it, and all later points in the same cube are thinned. Because tasks run in
            // parallel, which point is first depends on task timing.
            HashSet<Tuple<int, int, int>> setCubeIndexes = new HashSet<Tuple<int, int, int>>();
            return unfilteredLines.BufferedParallelIterator(10, (line) =>
            {
                for (int i = 0; i < line.NumPointInLine; ++i)
                {
                    // Points carrying the null-reminder range have no position and take no part in
                    // thinning.
                    if (line.Range[i] == MathConstants.NullReminderInMeter)
                    {
                        continue;
                    }
                    double range = line.Range[i];
                    double azimuth = line.Az[i];
                    double elevation = line.El[i];

                    double x, y, z;
                    ConvertCoordinates(azimuth, elevation, range, out x, out y, out z);

                    var cube3d = PositionToCube3D(x, y, z, targetResolutionInMeter);
                    lock (setCubeIndexes)
                    if (setCubeIndexes.Contains(cube3d))
                    {
                        // Negating the absolute value keeps points that are already invalid
                        // negative. Flipping the sign of such a point would make it valid again.
                        line.Intensity[i] = -Math.Abs(line.Intensity[i]);
                    }
                    else
                    {
                        setCubeIndexes.Add(cube3d);
                    }
                }

                return line;
            });
        }

        /// <summary>
        /// An extension method that thinning filter random survivor.
        /// </summary>
        /// <param name="unfilteredLines">An IEnumerable&lt;IDecompressedLine&gt; to act on.</param>
        /// <param name="targetResolutionInMillimeter">The target resolution in millimeter.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> ThinningFilterRandomSurvivor(
            this IEnumerable<IDecompressedLine> unfilteredLines, 
            float targetResolutionInMillimeter)
        {
            // Two passes: the first collects every candidate point per cube, and the second keeps
            // one randomly chosen point per cube.
            double targetResolutionInMeter = targetResolutionInMillimeter * 0.001;
            // Key is the cube index. The value lists (LineIndex, point index) pairs, so line
            // indices must be unique across the scan for the survivor to be identified.
            Dictionary<Tuple<int, int, int>, List<Tuple<int, int>>> mapCube3dLineIndexToRangeIndex = new Dictionary<Tuple<int, int, int>, List<Tuple<int, int>>>();
            var firstPass = unfilteredLines.BufferedParallelIterator(10, 
                (line) => 
                {
                    for (int i = 0; i < line.NumPointInLine; ++i)
                    {
                        if (line.Range[i] == MathConstants.NullReminderInMeter)
                        {
                            continue;
                        }
                        double range = line.Range[i];
                        double azimuth = line.Az[i];
                        double elevation = line.El[i];

                        double x, y, z;
                        ConvertCoordinates(azimuth, elevation, range, out x, out y, out z);

                        var cube3d = PositionToCube3D(x, y, z, targetResolutionInMeter);

                        lock (mapCube3dLineIndexToRangeIndex)
                        if (mapCube3dLineIndexToRangeIndex.ContainsKey(cube3d))
                        {
                            mapCube3dLineIndexToRangeIndex[cube3d].Add(new Tuple<int, int>(line.LineIndex, i));
                        }
                        else
                        {
                            mapCube3dLineIndexToRangeIndex.Add(cube3d, new List<Tuple<int, int>>() { new Tuple<int, int>(line.LineIndex, i) });
                        }
                    }

                    return line;
                });
            // Draining the lazy first pass is what fills the map. Without this loop the map would
            // be empty when survivors are picked.
            foreach (var item in firstPass)
            { 
            }
            Dictionary<Tuple<int, int, int>, Tuple<int, int>> mapCube3dSurvivorLineIndexToRangeIndex = new Dictionary<Tuple<int,int,int>,Tuple<int,int>>();
            {
                Random rand = new Random();
                foreach (var item in mapCube3dLineIndexToRangeIndex)
                {
                    var cube = item.Key;
                    var candidates = item.Value;
                    int numCandidates = candidates.Count;
                    // Every list is created with one element, so this guard always holds.
                    if (0 < numCandidates)
                    {
                        // Random is created without a seed, so repeated runs keep different
                        // survivors.
                        int pick = rand.Next(numCandidates);
                        mapCube3dSurvivorLineIndexToRangeIndex.Add(cube, candidates[pick]);
                    }
                }
            }
            // The second pass enumerates unfilteredLines again. The source must yield the same
            // lines with the same values, or cubes would be computed that the first pass never
            // saw.
            var secondPass = unfilteredLines.BufferedParallelIterator(10, 
                (line) =>
                {
                    for (int i = 0; i < line.NumPointInLine; ++i)
                    {
                        if (line.Range[i] == MathConstants.NullReminderInMeter)
                        {
                            continue;
                        }
                        double range = line.Range[i];
                        double azimuth = line.Az[i];
                        double elevation = line.El[i];

                        double x, y, z;
                        ConvertCoordinates(azimuth, elevation, range, out x, out y, out z);

                        var cube3d = PositionToCube3D(x, y, z, targetResolutionInMeter);
                        // Relies on the second pass computing exactly the same cube for each point
                        // as the first pass did.
                        var surviorIndex = mapCube3dSurvivorLineIndexToRangeIndex[cube3d];
                        // Only the chosen survivor keeps its sign. Every other point in the cube
                        // is forced negative, as in ThinningFilter.
                        if (line.LineIndex != surviorIndex.Item1 || i != surviorIndex.Item2)
                        {
                            line.Intensity[i] = -Math.Abs(line.Intensity[i]);
                        }
                    }

                    return line;
                });
            return secondPass;
        }

        /// <summary>
        /// Convert coordinates.
        /// </summary>
        /// <param name="phi">The angle horizontally.</param>
        /// <param name="omega">The angle vertically.</param>
        /// <param name="range">The length of the vector.</param>
        /// <param name="x">[out] The x coordinate.</param>
        /// <param name="y">[out] The y coordinate.</param>
        /// <param name="z">[out] The z coordinate.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ConvertCoordinates(double phi, double omega, double range, out double x, out double y, out double z)
        {
            // Spherical to Cartesian, with azimuth measured from the y axis toward x. For example,
            // phi = 0 and omega = 0 give (0, range, 0), and phi = π/2 gives (range, 0, 0).
            var rxy = Math.Cos(omega);

            x = rxy * Math.Sin(phi) * range;

            y = rxy * Math.Cos(phi) * range;

            z = Math.Sin(omega) * range;
        }

        /// <summary>
        /// Position to cube 3d index.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="z">The z coordinate.</param>
        /// <param name="targetResolutionInMeter">The target resolution in meter.</param>
        /// <returns>3d cube index.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Tuple<int, int, int> PositionToCube3D(double x, double y, double z, double targetResolutionInMeter)
        {
            // Floor, not truncation, so that the cubes just below zero get their own index. For
            // example, x = -0.001 with a 0.005 m cube gives -0.2, which floors to -1, while 0.012
            // gives 2.4, which floors to 2. Convert.ToInt32 throws OverflowException if the
            // quotient is outside the int range.
            int xIndex = Convert.ToInt32(Math.Floor(x / targetResolutionInMeter));
            int yIndex = Convert.ToInt32(Math.Floor(y / targetResolutionInMeter));
            int zIndex = Convert.ToInt32(Math.Floor(z / targetResolutionInMeter));

            return Tuple.Create<int, int, int> (xIndex, yIndex, zIndex);
        }

        /// <summary>
        /// Check if the intensity of the line index is not nagative.
        /// </summary>
        /// <param name="line">The decompressed line.</param>
        /// <param name="idx">The index to check.</param>
        /// <returns>True if not negative. Otherwise, false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsIntensityNotNegative(IDecompressedLine line, int idx)
        {
            // Zero counts as valid, which is why zero intensities on P16 are set to -0.1
            // elsewhere.
            return 0 <= line.Intensity[idx];
        }

        /// <summary>
        /// Negates the intensity of the input line at the given index.
        /// </summary>
        /// <param name="line">The decompressed line.</param>
        /// <param name="idx">The index to check.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void NegateIntensityIfNotNegative(IDecompressedLine line, int idx)
        {
            if (IsIntensityNotNegative(line, idx))
            {
                // Only non-negative values are flipped, so a second call leaves the point
                // negative. Zero stays zero and so still counts as not negative.
                line.Intensity[idx] = -line.Intensity[idx];
            }
        }

        /// <summary>
        /// An extension method that smoothing filter.
        /// </summary>
        /// <param name="unfilteredLines">An IEnumerable&lt;IDecompressedLine&gt; to act on.</param>
        /// <param name="filterConfiguration">Filter configuration setting.</param>
        /// <param name="numAz">Number of azs.</param>
        /// <param name="angleSpacing">The angle spacing.</param>
        /// <param name="gaussianSpotSizeFilter">Specifies whether the Smoothing filter should take into account the beam paramenters of the scanner (gaussian spotsize filter on ranges)</param>
        /// <param name="gaussianSpotSizeParam">Beam parameter 1 of the scanner.</param>
        /// <param name="gaussianSpotSizeParamSigmaFactor">Used by scanning algorithms to determine if a particular intensity indicates that the beam was hitting more than one object.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> SmoothingFilter(
            this IEnumerable<IDecompressedLine> unfilteredLines,
            Tuple<bool, bool, bool, float, ScannerType> filterConfiguration,
            int numAz,
            double angleSpacing,
            bool gaussianSpotSizeFilter,
            double gaussianSpotSizeParam,
            double gaussianSpotSizeParamSigmaFactor)
        {
            // Sliding window of 2 + numAz lines, moving forward one line at a time. Each window
            // becomes one SmoothingLine.
            var results = unfilteredLines.ToObservable<IDecompressedLine>().Buffer(2 + numAz, 1);
            // 71st to filter out. 1st and 71st could either filter both out or none, no double point detection with 35 frontlines and 35 backlines.
            const int numOfBackLines = 34;
            const int numOfFrontLines = 0;

            // The tuple items are passed on by position, so their order must match the
            // SmoothingLine constructor's parameter order. Null results are dropped.
            var o2 = results.Select(set => new SmoothingLine(set.ToList(), filterConfiguration.Item1, filterConfiguration.Item2, filterConfiguration.Item3, filterConfiguration.Item4, filterConfiguration.Item5, numAz, angleSpacing, gaussianSpotSizeFilter, gaussianSpotSizeParam, numOfFrontLines, numOfBackLines, gaussianSpotSizeParamSigmaFactor)).ToEnumerable().Where(result => result != null).Select(line => line.Export());
            return o2;
        }

        /// <summary>
        /// Using random elevation compensation to randomize elevation of each line. 
        /// Usually the difference(randomized elevation value - unrandomized elevation value) is limited around +-3deltaEl, ( <see cref=" delta Elevation"/>) which, as elevation randomization method in MessungConfig, is synchronized with modeling project following RetictleScanning mandates.
        /// </summary>
        /// <param name="lines">An IEnumerable&lt;IDecompressedLine&gt; to act on.</param>
        /// <param name="deltaElFactor">Controlls the difference between isotropic modeling(ray-tracing) and real measurement. Default value is 0, therefore no improvements on model-measurement-comparison. </param>
        /// <param name="deltaEl">Delta elevation(rad) between lines(vertical difference between lines of sight), which is also the controlling variable</param>

        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> ElevationRandomizer(
            this IEnumerable<IDecompressedLine> lines, 
            double deltaElFactor,
            double deltaEl)
        {
            foreach (var line in lines)
            {
                // Randomises the line in place before yielding it.
                line.RandomizeElevation(deltaElFactor, deltaEl);
                yield return line;
            }
        }

        /// <summary>
        /// Passes the lines through unchanged; the delta elevation is not applied.
        /// </summary>
        /// <param name="lines">An IEnumerable&lt;IDecompressedLine&gt; to act on.</param>
        /// <param name="deltaEl">Delta elevation(rad) between lines(vertical difference between lines of sight).</param>

        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> ElevationRandomizer(
            this IEnumerable<IDecompressedLine> lines,
            double deltaEl)
        {
            // This overload yields every line unchanged, and deltaEl is not read.
            foreach (var line in lines)
            {
                yield return line;
            }
        }

        /// <summary>
        /// An extension method that discards the overlapping lines described by lines.
        /// </summary>
        /// <param name="lines">The lines to act on.</param>
        /// <param name="numOfNonOverlappingFrontLines">Number of non overlapping front lines.</param>
        /// <param name="numOfOverlappingFrontLines">Number of overlapping front lines.</param>
        /// <param name="numOfNonOverlappingBackLines">Number of non overlapping back lines.</param>
        /// <param name="numOfOverlappingBackLines">Number of overlapping back lines.</param>
        /// <param name="keepOriginalLineNumbering">Keep original lines numbering after discarding or reserve discarded number. e.g. if false, will forcedly reserve discarded lines number. Always accept false from user currently.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> DiscardOverlappingLines(
            this IEnumerable<IDecompressedLine> lines,
            int numOfNonOverlappingFrontLines,
            int numOfOverlappingFrontLines,
            int numOfNonOverlappingBackLines,
            int numOfOverlappingBackLines,
            bool keepOriginalLineNumbering)
        {
            // The same filter as SeparateLinesForStreams.
            return lines.SeparateLinesForStreams(numOfNonOverlappingFrontLines, numOfOverlappingFrontLines, numOfNonOverlappingBackLines, numOfOverlappingBackLines, keepOriginalLineNumbering);
        }

        /// <summary>
        /// An extension method that user intensity map.
        /// </summary>
        /// <param name="lines">The lines to act on.</param>
        /// <param name="userIntensityMap">Configured user intensity map instance.</param>
        /// <returns>Return <see cref="Alrinor.Scanning.Data.UserIntensityMap"/>.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> UserIntensityMap(
            this IEnumerable<IDecompressedLine> lines,
            UserIntensityMap userIntensityMap)
        {
            foreach (var line in lines)
            {
                // Intensities are corrected in place, with the line's ranges as input.
                userIntensityMap.CorrectIntensityLine(line.Intensity, line.Range);
                yield return line;
            }
        }

        /// <summary>Observes the exception of a task.</summary>
        /// <param name="task">A Task to act on.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ObserveTaskException(Task task)
        {
            // Reading Exception marks a faulted task's exception as observed.
            _ = task.Exception;
        }

        /// <summary>Checks whether an ambiguity state has passed the first point transfer.</summary>
        /// <param name="state">The state to check.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasAmbiguityFirstPointTransfer(AmbiguityLine.States state)
        {
            return state >= AmbiguityLine.States.FirstPointTransfer;
        }

        /// <summary>Checks whether an ambiguity state has passed the current line transfer.</summary>
        /// <param name="state">The state to check.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasAmbiguityCurrentLineTransfer(AmbiguityLine.States state)
        {
            return state >= AmbiguityLine.States.CurrentLineTransfer;
        }

        /// <summary>Accepts every ambiguity state.</summary>
        /// <param name="state">The state to check.</param>
        /// <returns>Always true.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool AcceptAnyAmbiguityState(AmbiguityLine.States state)
        {
            return true;
        }

        /// <summary>Checks whether an ambiguity line exists.</summary>
        /// <param name="line">The line to check.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsAmbiguityLineNotNull(AmbiguityLine line)
        {
            return line != null;
        }

        /// <summary>Checks whether an ambiguity line is in use and not yet exported.</summary>
        /// <param name="line">The line to check.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsAmbiguityLinePending(AmbiguityLine line)
        {
            return line.State != AmbiguityLine.States.None && line.State != AmbiguityLine.States.Exported;
        }

        /// <summary>Gets the line index of a line.</summary>
        /// <param name="line">The line.</param>
        /// <returns>The line index.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetLineIndex(IDecompressedLine line)
        {
            return line.LineIndex;
        }

        /// <summary>Checks whether a bump state has passed the first point transfer.</summary>
        /// <param name="state">The state to check.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasBumpFirstPointTransfer(BumpLine.States state)
        {
            return state >= BumpLine.States.FirstPointTransfer;
        }

        /// <summary>Checks whether a bump state has passed the current line transfer.</summary>
        /// <param name="state">The state to check.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasBumpCurrentLineTransfer(BumpLine.States state)
        {
            return state >= BumpLine.States.CurrentLineTransfer;
        }

        /// <summary>Checks whether a bump state has passed the next line transfer.</summary>
        /// <param name="state">The state to check.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasBumpNextLineTransfer(BumpLine.States state)
        {
            return state >= BumpLine.States.NextLineTransfer;
        }

        /// <summary>Checks whether a bump state has passed the left border check.</summary>
        /// <param name="state">The state to check.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasBumpLeftBorder(BumpLine.States state)
        {
            return state >= BumpLine.States.LeftIsBorder;
        }

        /// <summary>Checks whether a bump state has passed the right border check.</summary>
        /// <param name="state">The state to check.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasBumpRightBorder(BumpLine.States state)
        {
            return state >= BumpLine.States.RightIsBorder;
        }

        /// <summary>Accepts every bump state.</summary>
        /// <param name="state">The state to check.</param>
        /// <returns>Always true.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool AcceptAnyBumpState(BumpLine.States state)
        {
            return true;
        }

        /// <summary>Checks whether a bump line exists.</summary>
        /// <param name="line">The line to check.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsBumpLineNotNull(BumpLine line)
        {
            return line != null;
        }

        /// <summary>Checks whether a bump line is in use and not yet exported.</summary>
        /// <param name="line">The line to check.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsBumpLinePending(BumpLine line)
        {
            return line.State != BumpLine.States.None && line.State != BumpLine.States.Exported;
        }

        /// <summary>Traces the exception of a faulted buffered parallel task.</summary>
        /// <typeparam name="TSource">Type of the source.</typeparam>
        /// <typeparam name="TResult">Type of the result.</typeparam>
        /// <param name="task">A Task to act on.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void TraceTaskError<TSource, TResult>(Task task)
        {
            if (task.Exception != null)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, task.Exception.ToString());
            }
        }

        /// <summary>Does nothing.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DoNothing()
        {
        }

        /// <summary>Traces the reason why a task was aborted.</summary>
        /// <param name="task">A Task to act on.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void TraceTaskAborted(Task task)
        {
            if (task.Exception != null)
            {
                Trace.TraceInformation("Task aborded because of {0}", task.Exception.InnerException);
            }
        }

        /// <summary>Checks whether a merged pair is in use and not yet exported.</summary>
        /// <param name="pair">A Tuple&lt;DoubleScanMergerLine,DoubleScanMergerLine&gt; to act on.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsMergerPairPending(Tuple<DoubleScanMergerLine, DoubleScanMergerLine> pair)
        {
            // Only Item1's state is checked. Item2 has no effect on whether the pair is kept.
            return pair.Item1.State != DoubleScanMergerLine.States.None && pair.Item1.State != DoubleScanMergerLine.States.Exported;
        }

        /// <summary>Checks whether a mixed pixel line has passed the first point transfer.</summary>
        /// <param name="line">A MixedPixelLine to act on.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasMixedPixelFirstPointTransfer(MixedPixelLine line)
        {
            return line.State >= MixedPixelLine.States.FirstPointTransfer;
        }

        /// <summary>Checks whether a mixed pixel line has passed the current line transfer.</summary>
        /// <param name="line">A MixedPixelLine to act on.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasMixedPixelCurrentLineTransfer(MixedPixelLine line)
        {
            return line.State >= MixedPixelLine.States.CurrentLineTransfer;
        }

        /// <summary>Checks whether a mixed pixel line has passed the left border check.</summary>
        /// <param name="line">A MixedPixelLine to act on.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasMixedPixelLeftBorder(MixedPixelLine line)
        {
            return line.State >= MixedPixelLine.States.LeftIsBorder;
        }

        /// <summary>Checks whether a mixed pixel line has passed the right border check.</summary>
        /// <param name="line">A MixedPixelLine to act on.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasMixedPixelRightBorder(MixedPixelLine line)
        {
            return line.State >= MixedPixelLine.States.RightIsBorder;
        }

        /// <summary>Checks whether a mixed pixel line has passed the comparability check.</summary>
        /// <param name="line">A MixedPixelLine to act on.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsMixedPixelPointComparable(MixedPixelLine line)
        {
            return line.State >= MixedPixelLine.States.PointIsComparable;
        }

        /// <summary>Checks whether a mixed pixel line has passed the previous line transfer.</summary>
        /// <param name="line">A MixedPixelLine to act on.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasMixedPixelPrevLineTransfer(MixedPixelLine line)
        {
            return line.State >= MixedPixelLine.States.PrevLineTransfer;
        }

        /// <summary>Checks whether a mixed pixel line has passed the mixed pixel detection.</summary>
        /// <param name="line">A MixedPixelLine to act on.</param>
        /// <returns>Return bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsMixedPixelDetected(MixedPixelLine line)
        {
            return line.State >= MixedPixelLine.States.MixedPixelDetected;
        }

        /// <summary>Accepts every mixed pixel line.</summary>
        /// <param name="line">A MixedPixelLine to act on.</param>
        /// <returns>Always true.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool AcceptAnyMixedPixelLine(MixedPixelLine line)
        {
            return true;
        }

        /// <summary>A line in a <see cref="PriorityQueue{T}"/>, ordered by ascending line index.</summary>
        private class QueuedLine : IComparable<QueuedLine>
        {
            public QueuedLine(IDecompressedLine line)
            {
                Line = line;
            }

            public IDecompressedLine Line { get; private set; }

            public int CompareTo(QueuedLine other)
            {
                return Line.LineIndex.CompareTo(other.Line.LineIndex);
            }
        }
    }
}
