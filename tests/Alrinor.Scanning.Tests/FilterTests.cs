/*
 * Exercises the scan-line processing of the scanning library through xUnit facts: sorting and gap
 * filling by spatial index, dummy-line generation and removal, flag-based noise removal, stream
 * separation, intensity and scale corrections, thinning, profiler settling, and the filters routed
 * through MarvinFilter. Most facts build synthetic lines with the shared Line helper, which
 * FlaggedLine and MarvinFilterTests.Lines extend by setting per-point flags. They then compare the
 * resulting LineSpatialIndex sequence through Indices or read per-point values back. The helpers
 * build new lines on every call and the classes hold no fields, so facts share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alrinor.Scanning.Data;
using Alrinor.Scanning.Measurement;
using Xunit;

namespace Alrinor.Scanning.Tests
{
    /// <summary>
    /// Facts for the managed filters; Line is internal static so MarvinFilterTests can build the
    /// same synthetic lines.
    /// </summary>
    public class FilterTests
    {
        [Fact]
        public void SortBy_SortsWithinItsBufferAndFlushesTheRest()
        {
            // The last key comes out of the buffer at the end: the flush must stop after it.
            var sorted = BufferedSorter.SortBy(new[] { 3, 1, 2, 0 }, x => x).ToList();
            // Four keys in and four out in order, so the final flush neither drops nor repeats an
            // element.
            Assert.Equal(new[] { 0, 1, 2, 3 }, sorted);
        }

        [Fact]
        public void PriorityQueue_DequeuesInAscendingOrder()
        {
            var queue = new PriorityQueue<int>();
            // The duplicate 1 checks that equal priorities are both kept and dequeued.
            foreach (var x in new[] { 5, 1, 4, 2, 3, 1 })
            {
                queue.Enqueue(x);
            }
            // The heap check runs after all enqueues and before any dequeue, so it covers the
            // fully built queue.
            Assert.True(queue.IsConsistent());
            // Exactly six dequeues, one per enqueued value, so the queue should then be empty.
            var result = Enumerable.Range(0, 6).Select(i => queue.Dequeue()).ToList();
            Assert.Equal(new[] { 1, 1, 2, 3, 4, 5 }, result);
            Assert.Equal(0, queue.Count());
        }
    
        // A P20 line with n valid points at ranges 10, 11, ...; face I unless given.
        internal static P20DecompressedLine Line(int index, Face face = Face.I, int n = 4)
        {
            // With the default n = 4 the ranges are 10, 11, 12, 13; azimuth is 0.01 times the line
            // index and elevation 0.01 times the point index, so point 0 of Line(1) sits at
            // azimuth 0.01, elevation 0 and range 10.
            var line = new P20DecompressedLine(n, 1) { LineSpatialIndex = index, LineFace = face };
            for (int i = 0; i < n; ++i)
            {
                line.Range[i] = 10 + i;
                // A positive intensity lets later facts tell kept points (0.5) from points that
                // removers overwrite with a negative value.
                line.Intensity[i] = 0.5f;
                line.Az[i] = 0.01f * index;
                line.El[i] = 0.01f * i;
            }
            return line;
        }

        private static int[] Indices(IEnumerable<IDecompressedLine> lines)
        {
            // Projecting to spatial indices lets ordering and gap-filling results be compared as
            // plain int arrays.
            return lines.Select(l => l.LineSpatialIndex).ToArray();
        }

        [Fact]
        public void OrderAndFill_SortsAndFillsGaps()
        {
            var lines = new IDecompressedLine[] { Line(2), Line(0), Line(1) };
            // With the index list 0, 1, 2, 5 only the present lines come out sorted; no line is
            // made up for the absent index 5.
            Assert.Equal(new[] { 0, 1, 2 }, Indices(lines.SortScanLines(new List<int> { 0, 1, 2, 5 })));
            Assert.Equal(new[] { 0, 1 }, Indices(lines.SortScanLines(2)));

            var gappy = new IDecompressedLine[] { Line(3), Line(1), Line(2), Line(5) };
            // The gap at 4 between 3 and 5 is filled, but nothing is added before the lowest index
            // 1.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Indices(FilterIterators.SortScanLines2(gappy)));
            var sorted3 = FilterIterators.SortScanLines3(gappy).ToList();
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, Indices(sorted3));
            // sorted3[3] is the filled index 4, and its point 0 is not valid.
            Assert.False(sorted3[3].IsPointValid(0));

            // Both variants fill the interior gap only: 5 and 6 between 4 and 7, 4 and 5 between 3
            // and 6.
            Assert.Equal(new[] { 4, 5, 6, 7 }, Indices(new IDecompressedLine[] { Line(4), Line(7) }.SlidingWindowSortAndFillMissingScanLines()));
            Assert.Equal(new[] { 3, 4, 5, 6 }, Indices(new IDecompressedLine[] { Line(3), Line(6) }.SimpleSortAndFillMissingScanLines()));

            // Face I lines 0 and 1, then dummies 2..4 (span 2): the dummies carry the line's layout.
            var filled = new IDecompressedLine[] { Line(0), Line(1) }.FillUp(2, 10).ToList();
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Indices(filled));
            Assert.Equal(4, filled[4].NumPointInLine);
            Assert.Equal(new[] { 0, 1 }, Indices(filled.WithoutDummyLines()));
            Assert.Equal(new[] { 0, 5, 1, 2, 3, 6, 7 }, Indices(new IDecompressedLine[] { Line(0), Line(5, Face.II) }.FillUp(1, 10)));
            var untilMax = new IDecompressedLine[] { Line(0), Line(3, Face.II) }.FillUpUntilMaxLineNumber(5).ToList();
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, Indices(untilMax));
            Assert.Equal(Face.II, untilMax[5].LineFace);
            // ToList forces the lazy sequence so the throw happens inside the lambda;
            // Assert.Throws<Exception> passes only for exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => new IDecompressedLine[] { new P20DecompressedInvalidLine(1, 1, 0) { LineFace = (Face)7 } }.FillUp(1, 1).ToList());
        }

        [Fact]
        public void CancellationDummies_FillEachMissingNumberOnce()
        {
            // Dense lines 0..10 with span 10: no dummy for 10 (it is real), one dummy 20.
            var dense = Enumerable.Range(0, 11).Select(i => (IDecompressedLine)Line(i)).ToList();
            var generated = dense.CancellationDummyScanLineGenerator(10, 20).ToList();
            // Expected output is 0 to 10 unchanged plus a single 20, twelve lines in all.
            Assert.Equal(Enumerable.Range(0, 11).Concat(new[] { 20 }), Indices(generated));
            // The dummy 20 copies the four-point layout of the real lines.
            Assert.Equal(4, generated.Last().NumPointInLine);
            Assert.Equal(new[] { 0, 10, 20 }, Indices(new IDecompressedLine[] { Line(10) }.CancellationDummyScanLineGenerator(10, 20)));

            // The input repeats 2 and holds 5, beyond the limit 3.
            var sorted = new IDecompressedLine[] { Line(0), Line(2), Line(2), Line(5) }.CancellationDummyScanLineGeneratorSorted(3).ToList();
            // The duplicate 2 appears once, 5 is dropped, and the missing 1 and 3 are appended
            // after the real lines rather than sorted in.
            Assert.Equal(new[] { 0, 2, 1, 3 }, Indices(sorted));
            // sorted[2] is the dummy 1, whose point 0 is invalid.
            Assert.False(sorted[2].IsPointValid(0));

            // The middle line has zero points; the remover drops it and keeps both real lines.
            var withEmpty = new IDecompressedLine[] { Line(0), new P20DecompressedLine(0, 1), Line(1) };
            Assert.Equal(new[] { 0, 1 }, Indices(withEmpty.CancellationDummyScanLineRemover()));
        }

        private static P20DecompressedLine FlaggedLine(int index)
        {
            var line = Line(index);
            // Each of points 0 to 3 gets a different flag, so a filter's effect on a flag type
            // shows as a single point's validity.
            line.ADCOverflow[0] = true;
            line.Ambiguity[1] = true;
            line.ArtifactSNR[2] = true;
            line.MixedPixelFilterResult[3] = true;
            return line;
        }

        [Fact]
        public void NoisePoints_AreMarkedByTheirFlags()
        {
            // ScanStationP20 is of the P20 family: the WFD flag is ArtifactSNR.
            var lines = FilterIterators.GetLinesFilteringOutNoisePoints(new IDecompressedLine[] { FlaggedLine(0), FlaggedLine(1) }, true, true, false, true, ScannerType.ScanStationP20).ToList();
            Assert.Equal(2, lines.Count);
            // Only point 3, carrying MixedPixelFilterResult, stays valid; points 0 to 2 are
            // removed.
            Assert.Equal(new[] { false, false, false, true }, Enumerable.Range(0, 4).Select(i => lines[1].IsPointValid(i)));
            // With the software mixed-pixel filter on, the WFD flag is not consulted.
            var live = FilterIterators.LiveModeGetLineFilteringOutNoisePoints(FlaggedLine(0), ScannerType.ScanStationP20, false, true, true, false);
            // The live variant inverts that outcome: points 0 to 2 stay valid and only point 3 is
            // removed.
            Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(0, 4).Select(i => live.IsPointValid(i)));
            // A C10 line is rejected with ArgumentException, raised during enumeration, which
            // ToList forces.
            Assert.Throws<ArgumentException>(() => FilterIterators.GetLinesFilteringOutNoisePoints(new IDecompressedLine[] { new Measurement.C10Format.C10DecompressedLine(2) }, true, true, true, true, ScannerType.ScanStationP20).ToList());

            // Three removers given equivalent settings must produce the same result.
            foreach (var removed in new[]
            {
                new IDecompressedLine[] { FlaggedLine(0), FlaggedLine(1) }.InvalidPointRemover(2, true, true, true, false, ScannerType.ScanStationP20).ToList(),
                new IDecompressedLine[] { FlaggedLine(0), FlaggedLine(1) }.BufferedInvalidPointRemover(2, true, true, true, false, ScannerType.ScanStationP20).ToList(),
                new IDecompressedLine[] { FlaggedLine(0), FlaggedLine(1) }.TraceFilterLines(Tuple.Create(true, true, true, 0)).ToList(),
            })
            {
                Assert.Equal(new[] { 0, 1 }, Indices(removed));
                // Removed points stay in the line with intensity -0.1; only point 1, carrying
                // Ambiguity, keeps 0.5.
                Assert.Equal(new[] { -0.1f, 0.5f, -0.1f, -0.1f }, removed[1].Intensity);
            }
            // TraceFilterLines also drops points beyond the maximum range.
            var far = new IDecompressedLine[] { Line(0) }.TraceFilterLines(Tuple.Create(false, false, false, 11)).Single();
            // With maximum range 11 the ranges 10 and 11 are kept and 12 and 13 cleared, so a
            // point at exactly the limit survives.
            Assert.Equal(new[] { 0.5f, 0.5f, -0.1f, -0.1f }, far.Intensity);

            var profiled = new IDecompressedLine[] { FlaggedLine(0) }.ProfilerFilter(Tuple.Create(true, false)).Single();
            // ProfilerFilter with (true, false) invalidates only point 0, the ADCOverflow point.
            Assert.Equal(new[] { false, true, true, true }, Enumerable.Range(0, 4).Select(i => profiled.IsPointValid(i)));
        }

        [Fact]
        public void SeparateLinesForStreams_DropsTheOverlaps()
        {
            // 2 front lines kept, 1 dropped, 2 back lines kept, 1 dropped.
            var lines = Enumerable.Range(0, 6).Select(i => (IDecompressedLine)Line(i)).ToList();
            // With the last flag false the four survivors come out numbered 0 to 3;
            // DiscardOverlappingLines with true keeps the original indices 0, 1, 3, 4.
            Assert.Equal(new[] { 0, 1, 2, 3 }, Indices(lines.SeparateLinesForStreams(2, 1, 2, 1, false)));
            Assert.Equal(new[] { 0, 1, 3, 4 }, Indices(lines.DiscardOverlappingLines(2, 1, 2, 1, true)));
            Assert.Equal(3, lines[3].LineSpatialIndex);
            // A seventh line makes the same 2 + 1 + 2 + 1 parameters throw once enumeration is
            // forced.
            lines.Add(Line(6));
            Assert.Throws<System.Reflection.InvalidFilterCriteriaException>(() => lines.SeparateLinesForStreams(2, 1, 2, 1, true).ToList());
        }

        [Fact]
        public void UserIntensityMap_CorrectsValidIntensities()
        {
            var map = new UserIntensityMap(Guid.Empty, 0.2f, 0.1f, 0.6f, 0.9f);
            var a = Line(0);
            var b = Line(1);
            // Point 0 of both lines is set to -1 so the fact can check that an invalid intensity
            // is left unchanged.
            a.Intensity[0] = b.Intensity[0] = -1f;
            // The results are discarded; ToList only forces the lazy pipeline, which changes the
            // lines in place.
            new IDecompressedLine[] { a }.UserIntensityMapTransformLight(map).ToList();
            new IDecompressedLine[] { b }.UserIntensityMap(map).ToList();
            Assert.Equal(-1f, a.Intensity[0]);
            Assert.NotEqual(0.5f, a.Intensity[1]);
            // Both variants must yield identical intensities, and point 1's 0.5 must have been
            // corrected.
            Assert.Equal(a.Intensity, b.Intensity);
        }

        [Fact]
        public void ApplyScaleFactor_ScalesRangesOnce()
        {
            // 1000 ppm atmospheric, 2000 ppm geometric (target scans only).
            var correction = new EnvironmentalCorrection(20, 1000, 0, 0, 1000, 2000, false);
            var scan = new IDecompressedLine[] { Line(0), Line(1) }.ApplyScaleFactor(correction, false).ToList();
            // 1000 ppm gives a factor 1.001, so range 10 becomes 10.01 to four decimals.
            Assert.Equal(10 * 1.001f, scan[1].Range[0], 4);
            var target = new IDecompressedLine[] { Line(0) }.ApplyScaleFactor(correction, true).Single();
            // For target scans the 2000 ppm factor 1.002 applies on top: 10 × 1.001 × 1.002 ≈
            // 10.03002.
            Assert.Equal(10 * 1.001f * 1.002f, target.Range[0], 4);
            // Feeding a buffered step upstream must not scale a line more than once.
            var buffered = new IDecompressedLine[] { Line(0), Line(1), Line(2) }.ApplyScaleFactor(correction, false).ThinningFilter(1).ToList();
            Assert.All(buffered, l => Assert.Equal(10 * 1.001f, l.Range[0], 4));
        }

        [Fact]
        public void Thinning_KeepsOnePointPerCube()
        {
            // Two lines with the same points: every point of the second falls in a claimed cube.
            var a = Line(0);
            // b repeats a's points under index 1, so every point of b lands in a cube that a
            // already holds.
            var b = Line(0);
            b.LineSpatialIndex = 1;
            var thinned = new IDecompressedLine[] { a, b }.ThinningFilter(5).ToList();
            // Of eight points only four keep a positive intensity.
            Assert.Equal(4, thinned.SelectMany(l => l.Intensity).Count(x => x > 0));

            var c = Line(0);
            var d = Line(0);
            d.LineSpatialIndex = 1;
            var survivors = new IDecompressedLine[] { c, d }.ThinningFilterRandomSurvivor(5).ToList();
            Assert.Equal(2, survivors.Count);
            // Both lines are still yielded, and for each point exactly one of c and d keeps a
            // positive intensity, whichever one it is.
            Assert.All(Enumerable.Range(0, 4), i => Assert.True(c.Intensity[i] > 0 ^ d.Intensity[i] > 0));
        }

        [Fact]
        public void ProfilerScanCircles_YieldsTheSettledLines()
        {
            var lines = new List<IDecompressedLine>();
            for (int i = 0; i < 4; ++i)
            {
                // CurrentLookIndex reaches TargetLookIndex 1 only on the fourth line, index 10,
                // whose range is 23.
                var line = new ScanLineProfilerData(2, 1) { LineSpatialIndex = 7 + i, TargetLookIndex = 1, CurrentLookIndex = i < 3 ? 0 : 1 };
                line.Range[0] = 20 + i;
                line.Intensity[0] = 0.5f;
                lines.Add(line);
            }
            // The head settles on the fourth line; the first two lines are always skipped.
            var circles = lines.ProfilerScanCircles().ToList();
            // Exactly one yielded line has a valid point 0, the one where the look index settled.
            var settled = circles.Single(l => l.IsPointValid(0));
            Assert.Equal(23f, settled.Range[0]);
            Assert.Equal(10, settled.LineSpatialIndex);
        }

        [Fact]
        public void ElevationRandomizer_ShiftsEachLineByOneOffset()
        {
            var line = Line(0);
            // With the single argument 0.01 the elevations 0, 0.01, 0.02, 0.03 come back
            // unchanged.
            Assert.Equal(new[] { 0f, 0.01f, 0.02f, 0.03f }, new IDecompressedLine[] { line }.ElevationRandomizer(0.01).Single().El);
            var shifted = new IDecompressedLine[] { line }.ElevationRandomizer(1.0, 0.01).Single().El;
            Assert.NotEqual(0f, shifted[0]);
            // With (1.0, 0.01) point 0 moves, but point 3 stays 0.03 above it, so the whole line
            // shifts by one offset.
            Assert.Equal(shifted[0] + 0.03f, shifted[3], 5);
        }

        [Fact]
        public void NoiseFilter_SmoothsTheCentreLine()
        {
            var lines = Enumerable.Range(0, 7).Select(i =>
            {
                var line = Line(i, Face.I, 9);
                for (int p = 0; p < 9; ++p)
                {
                    line.Range[p] = 10;
                }
                return (IDecompressedLine)line;
            }).ToArray();
            lines[3].Range[4] = 10.002f;
            var result = new NoiseFilter(QualityType.Acc1_MovMean4, 9, null).FilterRangeInLine(lines);
            Assert.Equal(3, result.Item1.LineSpatialIndex);
            // The raised point is pulled back towards 10, at most 10.0015.
            Assert.InRange(result.Item1.Range[4], 10f, 10.0015f);
            Assert.True(result.Item2.qs[4] > 1);
            Assert.Equal(-1f, result.Item1.Intensity[0]);
            // The input line keeps its 10.002, so the filter writes to a separate result line.
            Assert.Equal(10.002f, lines[3].Range[4]);

            // a filter made later for another revision leaves this filter's tables alone
            lines[3].Range[5] = 10.012f;
            var filter = new NoiseFilter(QualityType.Acc1_MovMean4, 9, null);
            new NoiseFilter(QualityType.Acc1_MovMean4, 9, new Version(1, 1, 0));
            // An outlier of 0.012 at point 5 gives qs 1 when filtered with the first filter.
            Assert.Equal(1f, filter.FilterRangeInLine(lines).Item2.qs[5]);
        }

        [Fact]
        public void FilterMarvinRangeIntensityLines_FiltersLinesWithAFullWindow()
        {
            var lines = Enumerable.Range(0, 14).Select(i => (IDecompressedLine)Line(i, Face.I, 9)).ToList();
            var filtered = FilterIterators.FilterMarvinRangeIntensityLines(lines, true, true, false, 0).ToList();
            // Of 14 lines only 3 to 10 come out, so three lines at each end without a full window
            // are dropped; indices are sorted because output order is not asserted.
            Assert.Equal(Enumerable.Range(3, 8), Indices(filtered).OrderBy(i => i));
            // Line data is uniform, so range 14 of point 4 is kept to three decimals.
            Assert.All(filtered, l => Assert.Equal(10f + 4, l.Range[4], 3));

            // The lines at the edges between batches are filtered with neighbours from both.
            var twenty = Enumerable.Range(0, 20).Select(i => (IDecompressedLine)Line(i, Face.I, 9)).ToList();
            // With 20 lines the output is 3 to 16, with no gap where internal batches meet.
            Assert.Equal(Enumerable.Range(3, 14), Indices(FilterIterators.FilterMarvinRangeIntensityLines(twenty, true, true, false, 0)).OrderBy(i => i));

            // A source that fails ends the enumeration with its error instead of a wait without end.
            IEnumerable<IDecompressedLine> Failing() { yield return Line(0); throw new System.IO.InvalidDataException("cut"); }
            // Task.Run with Wait(10000) bounds a hang to ten seconds; Wait wraps the source's
            // exception in AggregateException.
            var run = System.Threading.Tasks.Task.Run(() => FilterIterators.FilterMarvinRangeIntensityLines(Failing(), true, true, false, 0).ToList());
            Assert.IsType<System.IO.InvalidDataException>(Assert.Throws<AggregateException>(() => run.Wait(10000)).InnerException);
        }

        [Fact]
        public void BufferedParallelIterator_KeepsOrderAndConvertsEachOnce()
        {
            // Counts how often the source is started, to prove it is enumerated once.
            int enumerations = 0;
            IEnumerable<int> Source()
            {
                enumerations++;
                for (int i = 0; i < 20; ++i)
                {
                    yield return i;
                }
            }
            var calls = new System.Collections.Concurrent.ConcurrentBag<int>();
            var result = Source().BufferedParallelIterator(4, x => { calls.Add(x); return x * 2; }).ToList();
            // Output keeps input order even though conversions run in parallel.
            Assert.Equal(Enumerable.Range(0, 20).Select(x => x * 2), result);
            Assert.Equal(1, enumerations);
            // The conversion ran once per element, twenty calls in all.
            Assert.Equal(20, calls.Count);
        }
    }

    // The filters that run through the native Marvin filter stand-in.
    public class MarvinFilterTests
    {
        private static List<IDecompressedLine> Lines(int count)
        {
            // Each line sets MixedPixelFilterResult on point 0 and Ambiguity on point 1, over the
            // four points from FilterTests.Line.
            return Enumerable.Range(0, count).Select(i =>
            {
                var line = FilterTests.Line(i);
                line.MixedPixelFilterResult[0] = true;
                line.Ambiguity[1] = true;
                return (IDecompressedLine)line;
            }).ToList();
        }

        [Fact]
        public void MixedPixelFilter_ExportsEveryLineWithItsFlags()
        {
            // The stand-in flags nothing, so the exported result clears the flags set beforehand.
            var config = Tuple.Create(true, true, 0.01, ScannerType.ScanStationP20);
            var compressed = new P20CompressedLine(4) { LineSpatialIndex = 99 };
            var input = Lines(5);
            // A compressed line with index 99 is inserted at position 2 among five decompressed
            // lines.
            input.Insert(2, compressed);
            var output = input.ToMixedPixelLineIterator(config, 5, 0.01).ToList();
            // The ordering puts 99 first, then the rest ascending, so the fact checks membership,
            // not output order.
            Assert.Equal(new[] { 99, 0, 1, 2, 3, 4 }, output.Select(l => l.LineSpatialIndex).OrderBy(i => i == 99 ? -1 : i));
            // The compressed line is returned as the same object, with Filtered set.
            Assert.True(compressed.Filtered);
            Assert.All(output.Where(l => l != compressed), l => Assert.False(((IP20DecompressedLine)l).MixedPixelFilterResult[0]));
            Assert.Equal(5, Lines(5).MixedPixelFilter(config, 5, 0.01).Count());
        }

        [Fact]
        public void DoubleScanMerger_YieldsTheFirstPassLines()
        {
            var first = Lines(12);
            // Both passes have twelve lines; every first-pass index 0 to 11 comes out once.
            var merged = first.DoubleScanMergerFilter(Lines(12), 12, ScannerType.ScanStationP40, 0.1f).ToList();
            Assert.Equal(Enumerable.Range(0, 12), merged.Select(l => l.LineSpatialIndex).OrderBy(i => i));
            // The merged status comes back on the lines: P40 ambiguity from the line data.
            Assert.All(merged, l => Assert.True(((IP20DecompressedLine)l).Ambiguity[1]));

            var run = new Measurement.Filters.Iterators.DoubleScanFilterIterator(1).Run(Lines(3), Lines(2), 0).ToList();
            // With three first-pass and two second-pass lines, only indices 0 and 1 are returned.
            Assert.Equal(new[] { 0, 1 }, run.Select(l => l.LineSpatialIndex));
        }

        [Fact]
        public void BumpFilter_ExportsEveryLine()
        {
            var bumped = FilterIterators.IterateFilterP20BumpLines(Lines(6), 6, 0.01, ScannerType.ScanStationP20).ToList();
            Assert.Equal(Enumerable.Range(0, 6), bumped.Select(l => l.LineSpatialIndex).OrderBy(i => i));
            // Every line is exported with its ranges 10 to 13 unchanged.
            Assert.All(bumped, l => Assert.Equal(new[] { 10f, 11f, 12f, 13f }, l.Range));
            Assert.Equal(6, Lines(6).BumpFilter(6, 0.01, ScannerType.ScanStationP20).Count());
        }

        [Fact]
        public void AmbiguityAndSmoothing_FilterOneLinePerWindow()
        {
            // Windows of 2 + 3 lines stepping by 2 over 6 lines: 0-4, 2-5, 4-5 and their middles.
            var ambiguity = Lines(6).AmbiguityFilter(3, ScannerType.ScanStationP20, 100).ToList();
            // Each window yields one line, giving 2, 4 and 5 in that order.
            Assert.Equal(new[] { 2, 4, 5 }, ambiguity.Select(l => l.LineSpatialIndex));
            // The stand-in marks nothing evil, so no point stays ambiguous.
            Assert.All(ambiguity, l => Assert.DoesNotContain(true, ((IP20DecompressedLine)l).Ambiguity));

            var config = Tuple.Create(true, false, false, 1f, ScannerType.ScanStationP20);
            foreach (var gauss in new[] { false, true })
            {
                // Both gauss settings must keep all four lines in order with their ranges
                // unchanged.
                var smoothed = Lines(4).SmoothingFilter(config, 3, 0.01, gauss, 1.0, 1.0).ToList();
                Assert.Equal(new[] { 0, 1, 2, 3 }, smoothed.Select(l => l.LineSpatialIndex));
                Assert.All(smoothed, l => Assert.Equal(new[] { 10f, 11f, 12f, 13f }, l.Range));
            }
        }

        [Fact]
        public void NativeWrappers_ReachTheStandInWithTheLineData()
        {
            // The first element of the version tuple starts with "MarvinFilter".
            Assert.StartsWith("MarvinFilter", MarvinFilter.GetFilterVersion().Item1);
            var lines = Lines(3).Select(l =>
            {
                var m = new MixedPixelLine();
                // Each MixedPixelLine imports its P20 line with argument 2 as a P20 scanner type.
                m.Import((IP20DecompressedLine)l, 2, ScannerType.ScanStationP20);
                return m;
            }).ToArray();
            // Azimuth 0.01 rad, elevation 0 and range 10: x = 10 sin(0.01), y = 10 cos(0.01).
            MarvinFilter.SphericalToCartesianHds(lines[1]);
            Assert.Equal(10 * Math.Sin(0.01), lines[1].X[0], 4);
            Assert.Equal(10 * Math.Cos(0.01), lines[1].Y[0], 4);
            // A window with an empty edge slot; every line is unpinned afterwards.
            MarvinFilter.OutlierDetection(new[] { null, lines[0], lines[1] }, 0, 1, ScannerType.ScanStationP20);
            lines[0].Empty();
        }
    }
}
