using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// This class provides the iterators that are used in <see cref="SpatialIdFilters"/>. 
    /// </summary>
    public static partial class FilterIterators
    {
        #region public methods

        /// <summary>
        /// Iterator that takes some decompressed lines to create a multishot measurement. Before, 
        /// between and after every line a "dummy" line was included to show where data was missing
        /// </summary>
        /// <param name="lines">Decompressed Lines, which need filling.</param>
        /// <param name="span">Missing lines before and after, which are not repeated over.</param>
        /// <param name="maxLineNumber">Maximum number of lines reported by the device so far.</param>
        /// <returns></returns>
        public static IEnumerable<IDecompressedLine> FillUp(
            this IEnumerable<IDecompressedLine> lines, int span, int maxLineNumber)
        {
            // Each input line overwrites these two values, so dummy lines are sized like the last
            // line read; on empty input they stay 0 and every dummy is built with zero elevations
            // and returns.
            int numElevs = 0;
            int numReturns = 0;
            // Only raised through Math.Max, so a start value of 0 treats face-II indices as
            // non-negative.
            int lastIndexOfFaceTwo = 0;
            // -1 means no face-II line has been seen yet.
            int firstIndexOfFaceTwo = -1;
            // With no face-I lines this stays 0. For example, empty input with maxLineNumber 10
            // and span 3 takes the single-face branch and yields dummies 1..4.
            int maxIndexOfFaceOne = 0;
            // Set by the first face-II line. After the loop it selects whether the gap and tail
            // rules of the two-face case apply, or the single-face tail rule.
            bool multiFace = false;

            // Every input line is yielded here in its original order. Dummies are appended only
            // after the source is exhausted, so they never interleave with real lines.
            foreach (IDecompressedLine l in lines)
            {
                // The check runs as each line is reached, so lines already yielded stay with the
                // consumer when a later line throws; a null element fails the is-test and throws
                // too.
                if (!(l is P20DecompressedLine)) throw new Exception("Unexptected type of line");

                P20DecompressedLine line = (P20DecompressedLine)l;

                numElevs = line.NumElevations;
                numReturns = line.NumReturns;

                if (line.LineFace == Face.I)
                {
                    // Face-I lines only raise the maximum, so their arrival order does not matter.
                    maxIndexOfFaceOne = Math.Max(maxIndexOfFaceOne, line.LineSpatialIndex);
                }
                else if (line.LineFace == Face.II)
                {
                    multiFace = true;
                    // Keeps the smallest face-II index whatever order the face-II lines arrive in.
                    if (firstIndexOfFaceTwo == -1 || line.LineSpatialIndex < firstIndexOfFaceTwo)
                    {
                        firstIndexOfFaceTwo = line.LineSpatialIndex;
                    }
                    // The trailing fill after face two starts from the largest face-II index.
                    lastIndexOfFaceTwo = Math.Max(lastIndexOfFaceTwo, line.LineSpatialIndex);
                }
                else
                {
                    throw new Exception("Unexpected face");
                }

                yield return line;
            }
            
            // Fill up holes until maxLineNumeber
            // Multiface case works like following: At first line of face one is used for comparison of beginning of fillup.
            // End of fillup is defined by first line of face two.
            // In single face case data of second face is not available at this stage, therefore we just count to max 
            // number of lines reported by the device so far.
            // Likewise for the end: In multiface case start is defined by lastIndexOfFaceTwo and in 
            // single face case by maxLineNumber.
            if (multiFace)
            {
                // The gap fill runs only when at least one index lies strictly between the last
                // face-I line and the first face-II line; maxIndexOfFaceOne 10 with
                // firstIndexOfFaceTwo 11 adds nothing here.
                if (maxIndexOfFaceOne + 1 < firstIndexOfFaceTwo)
                {
                    // Worked example: maxIndexOfFaceOne 10, firstIndexOfFaceTwo 30 and span 5 give
                    // fillStart 11 and fillEnd min(29, 16) = 16, so six dummies 11..16 follow the
                    // last face-I index. The guard above already ensures maxIndexOfFaceOne + 1 <=
                    // firstIndexOfFaceTwo - 1, so the Min on fillStart picks maxIndexOfFaceOne +
                    // 1.
                    int fillStart = Math.Min(firstIndexOfFaceTwo - 1, maxIndexOfFaceOne + 1);
                    int fillEnd = Math.Min(firstIndexOfFaceTwo - 1, fillStart + span);
                    for (int i = fillStart; i <= fillEnd; i++)
                    {
                        // Each dummy gets the sizes of the last input line and has all points
                        // marked dummy, so WithoutDummyLines removes it later. LineFace is not
                        // assigned here, unlike the tail dummies of FillUpUntilMaxLineNumber.
                        P20DecompressedLine dummyLine = new P20DecompressedLine(numElevs, numReturns);

                        dummyLine.LineSpatialIndex = i;

                        dummyLine.MarkAllPointsDummy();

                        yield return dummyLine;
                    }
                    // Continuing the example with maxLineNumber at least 29: fillStartEnd =
                    // min(maxLineNumber, max(17, 29)) = 29 and fillStopBegin = max(29 - 5, 17) =
                    // 24. The Max with fillEnd + 1 keeps this second block from repeating indices
                    // the first block already produced, and a smaller maxLineNumber pulls
                    // fillStartEnd down.
                    int fillStartEnd = Math.Min(maxLineNumber, Math.Max(fillEnd + 1, firstIndexOfFaceTwo - 1));
                    int fillStopBegin = Math.Max(fillStartEnd - span, fillEnd + 1);
                    // The second block runs whenever indices remain before the first face-II line.
                    // In the example 24 < 29, so dummies 24..28 are produced,
                    // and the middle of a long gap stays unfilled.
                    if (fillStopBegin < fillStartEnd)
                    {
                        // The upper bound is exclusive, so index fillStartEnd itself is never
                        // produced by this loop; in the example that is 29, the index just before
                        // face two.
                        for (int i = fillStopBegin; i < fillStartEnd; i++)
                        {
                            P20DecompressedLine dummyLine = new P20DecompressedLine(numElevs, numReturns);

                            dummyLine.LineSpatialIndex = i;

                            dummyLine.MarkAllPointsDummy();

                            yield return dummyLine;
                        }

                    }


                }
                // The tail fill after face two is independent of the gap fill above. With
                // lastIndexOfFaceTwo 50, maxLineNumber 100 and span 5 it yields dummies 51..56,
                // and 57..100 stay missing. Nothing is added when lastIndexOfFaceTwo + 1 >=
                // maxLineNumber, for example 99 and 100.
                if (lastIndexOfFaceTwo + 1 < maxLineNumber)
                {
                    int fillStart = Math.Min(maxLineNumber, lastIndexOfFaceTwo + 1);
                    int fillEnd = Math.Min(maxLineNumber, fillStart + span);
                    for (int i = fillStart; i <= fillEnd; i++)
                    {
                        P20DecompressedLine dummyLine = new P20DecompressedLine(numElevs, numReturns);

                        dummyLine.LineSpatialIndex = i;

                        dummyLine.MarkAllPointsDummy();

                        yield return dummyLine;
                    }
                }
            }
            else
            {
                // Single-face tail: with maxIndexOfFaceOne 90, maxLineNumber 93 and span 5,
                // fillStart is 91 and fillEnd is min(93, 96) = 93. The loop bound is inclusive, so
                // dummies 91..93 are produced, including maxLineNumber itself.
                if (maxIndexOfFaceOne + 1 < maxLineNumber)
                {
                    int fillStart = Math.Min(maxLineNumber, maxIndexOfFaceOne + 1);
                    int fillEnd = Math.Min(maxLineNumber, fillStart + span);
                    for (int i = fillStart; i <= fillEnd; i++)
                    {
                        P20DecompressedLine dummyLine = new P20DecompressedLine(numElevs, numReturns);

                        dummyLine.LineSpatialIndex = i;

                        dummyLine.MarkAllPointsDummy();

                        yield return dummyLine;
                    }
                }
            }
        }

        /// <summary>
        /// Iterator that passes on the lines and includes "dummy" lines between the last line of
        /// face one and the first line of face two, and after the last line up to the maximum line number.
        /// </summary>
        /// <param name="lines">Decompressed Lines, which need filling.</param>
        /// <param name="maxLineNumber">Maximum number of lines reported by the device so far.</param>
        /// <returns>Lines including the dummy lines.</returns>
        public static IEnumerable<IDecompressedLine> FillUpUntilMaxLineNumber(
            this IEnumerable<IDecompressedLine> lines, int maxLineNumber)
        {
            // Unlike FillUp, there is no span limit here: every missing index in the gap and in
            // the tail gets a dummy.
            int numElevs = 0;
            int numReturns = 0;
            int maxIndexOfFaceOne = 0;
            int maxIndexOfFaceTwo = 0;
            // Becomes true at the first face-II line, so the gap between the faces is filled once
            // only.
            bool faceTwoStarted = false;

            // Gap dummies are emitted inline, directly before the first face-II line, rather than
            // after all input lines.
            foreach (IDecompressedLine l in lines)
            {
                P20DecompressedLine line = l as P20DecompressedLine;
                // The as-cast gives null both for other line types and for a null element, and
                // both throw here.
                if (line == null) throw new Exception("Unexptected type of line");

                numElevs = line.NumElevations;
                numReturns = line.NumReturns;

                if (line.LineFace == Face.I)
                {
                    maxIndexOfFaceOne = Math.Max(maxIndexOfFaceOne, line.LineSpatialIndex);
                }
                else if (line.LineFace == Face.II)
                {
                    if (!faceTwoStarted)
                    {
                        for (int i = maxIndexOfFaceOne + 1; i < line.LineSpatialIndex; i++)
                        {
                            // numElevs and numReturns were already updated from this face-II line,
                            // so gap dummies take its sizes; no LineFace is set on them.
                            P20DecompressedLine dummyLine = new P20DecompressedLine(numElevs, numReturns)
                            {
                                LineSpatialIndex = i
                            };

                            dummyLine.MarkAllPointsDummy();

                            yield return dummyLine;
                        }
                        // Set after the loop, so later face-II lines, even ones out of order,
                        // never start another gap fill.
                        faceTwoStarted = true;
                    }
                    // Face-I lines arriving after face two has started still raise
                    // maxIndexOfFaceOne, but no further gap is filled for them.
                    maxIndexOfFaceTwo = Math.Max(maxIndexOfFaceTwo, line.LineSpatialIndex);
                }
                else
                {
                    throw new Exception("Unexpected face");
                }

                yield return line;
            }

            // The tail starts after the highest index of the last face seen. With face-II maximum
            // 30 and maxLineNumber 35, dummies 31..35 are yielded, inclusive, and tagged Face.II.
            // Empty input gives lastIndex 0 and dummies 1..maxLineNumber tagged Face.I with zero
            // sizes.
            int lastIndex = faceTwoStarted ? maxIndexOfFaceTwo : maxIndexOfFaceOne;
            if (lastIndex < maxLineNumber)
            {
                Face face = faceTwoStarted ? Face.II : Face.I;
                for (int i = lastIndex + 1; i <= maxLineNumber; i++)
                {
                    P20DecompressedLine dummyLine = new P20DecompressedLine(numElevs, numReturns)
                    {
                        LineSpatialIndex = i,
                        LineFace = face
                    };

                    dummyLine.MarkAllPointsDummy();

                    yield return dummyLine;
                }
            }
        }

        /// <summary>
        /// Gets all the lines but the dummy lines
        /// </summary>
        /// <param name="lines">Enumeration of lines</param>
        /// <returns>Lines without dummy lines</returns>
        public static IEnumerable<IDecompressedLine> WithoutDummyLines(
            this IEnumerable<IDecompressedLine> lines)
        {
            // Lazily yields, in order, every P20DecompressedLine whose IsDummy() is false; any
            // other element, including null, throws when it is reached.
            foreach (IDecompressedLine l in lines)
            {
                if (!(l is P20DecompressedLine)) throw new Exception("Unexptected type of line");

                var line = (P20DecompressedLine)l;

                if (!line.IsDummy()) yield return line;
            }
        }

        /// <summary>
        /// Takes the decompressed lines and converts them into MixedPixelLines.
        /// All pixels are passed on in the mixed pixel filters. Numbers of returns
        /// is reduced to one but not the number of pixels.
        /// </summary>
        /// <param name="unfilteredLines">decompressed lines</param>
        /// <param name="filterConfiguration">Parameters for the filter settings.</param>
        /// <param name="numAz">Number of azimuth angles</param>
        /// <param name="angleSpacing">Distance between 2 azimuth angles in rad</param>
        /// <returns>Setting the "filtered"-Flag to the scanData.</returns>
        public static IEnumerable<IDecompressedLine> ToMixedPixelLineIterator(
            this IEnumerable<IDecompressedLine> unfilteredLines,
            Tuple<bool, bool, double, ScannerType> filterConfiguration,
            int numAz,
            double angleSpacing)
        {
            // Tuple layout: Item1 enables noise mapping and is passed to the mixed-pixel step,
            // Item2 enables the normals stage, Item3 is the vertical resolution and Item4 the
            // scanner type.
            bool useCalibration = filterConfiguration.Item1;
            bool useNormals = filterConfiguration.Item2;
            ScannerType deviceType = filterConfiguration.Item4;
            double tVerticalResolution = filterConfiguration.Item3;
            // Advanced by angleSpacing for each decompressed line, starting at 0.
            double azimuthAngle = 0;

            // Monitor to synchronize access to variables used by multiple threads.
            object spinningLock = new object();
            // Counts tasks that have been started but have not yet finished. It is read and
            // written only under spinningLock, and the waits below loop until it is zero.
            uint barrier = 0;
            // Collects exceptions thrown by task actions on worker threads, so they can be raised
            // together on the enumerating thread after the last stage.
            List<Exception> spinningExceptions = new List<Exception>();
            // Indexed by LineSpatialIndex for window lookups. A later line with the same index
            // replaces the earlier entry here, while both stay in mixedPixelLines.
            Dictionary<uint, MixedPixelLine> sMixedPixelLines = new Dictionary<uint, MixedPixelLine>();
            // Largest spatial index seen; window positions above it are treated as outside the
            // scan rather than as missing lines.
            uint sMaxIndex = 0;
            // Keeps arrival order, which sets the order in which each stage visits the lines and
            // the order of the output.
            List<MixedPixelLine> mixedPixelLines = new List<MixedPixelLine>();

            // Starts a new Task executing 'action'. Increments 'barrier' to keep track
            // of all started Tasks; the Task decrements it again upon exit.
            Func<Action, Task> runTask = (action) =>
            {
                // The count is raised before the task starts, so a waiter cannot see zero while
                // this task is about to run.
                lock (spinningLock)
                {
                    barrier++;
                }

                Task t = new Task(() =>
                {
                    try
                    {
                        // Exceptions from action are stored, and finally always lowers the count
                        // and pulses. The enumerating thread is the only one that waits, so it
                        // wakes even when action throws.
                        action();
                    }
                    catch (Exception e)
                    {
                        lock (spinningLock)
                        {
                            spinningExceptions.Add(e);
                        }
                    }
                    finally
                    {
                        lock (spinningLock)
                        {
                            barrier--;
                            Monitor.Pulse(spinningLock);
                        }
                    }
                });

                // Runs only if the task ends faulted. Exceptions from action are already caught
                // above, so this logs only what escapes the wrapper itself.
                t.ContinueWith((task) =>
                {
                    if (task.Exception != null)
                        Trace.TraceEvent(TraceEventType.Error, 0, task.Exception.ToString());
                }, TaskContinuationOptions.OnlyOnFaulted);
                t.Start();

                return t;
            };

            // Supplies 2 * sLookUpStep + 1 lines adjacent to 'aLineNo'.
            // Returns null if one of the lines is not available or does not satisfy 'filter'.
            Func<uint, uint, Func<MixedPixelLine, bool>, MixedPixelLine[]> lineAccessFunc =
                (aLineNo, sLookUpStep, filter) =>
            {
                // Example: aLineNo 3 and step 7 give steps 15. The uint subtraction 3 - 7 wraps,
                // and in an unchecked context the cast to int yields -4, so positions -4..10 are
                // checked. Positions below 0 or above sMaxIndex are skipped rather than rejected.
                uint steps = sLookUpStep * 2 + 1;
                int start = (int)(aLineNo - sLookUpStep);
                for (uint i = 0; i < steps; i++)
                {
                    int position = start + (int)i;
                    if (position < 0 || position > (int)sMaxIndex)
                        continue;
                    MixedPixelLine l;
                    // A missing index inside 0..sMaxIndex, or a neighbour failing the filter,
                    // rejects the whole window. The caller then skips that line for the stage, and
                    // its State is not advanced.
                    if (!sMixedPixelLines.TryGetValue((uint)position, out l))
                        return null;
                    if (!filter(l))
                        return null;
                }

                // The array is built only after every check has passed. Slot i holds the line at
                // aLineNo - step + i, and out-of-range slots stay null; in the example above,
                // slots 0..3 are null.
                MixedPixelLine[] surroundingLines = new MixedPixelLine[steps];
                start = (int)(aLineNo - sLookUpStep);
                for (uint i = 0; i < steps; i++)
                {
                    int position = start + (int)i;
                    if (position < 0 || position > (int)sMaxIndex)
                        continue;
                    surroundingLines[i] = sMixedPixelLines[(uint)position];
                }
                return surroundingLines;
            };

            // Declared outside the loop and reassigned for every decompressed line; see the copies
            // made before runTask.
            Action noiseMappingRoutine;
            Action estimateNumberMixedPixelRoutine;
            Action sphericalToCartesianRoutine;

            uint numLines = 0;

            bool done = false;

            foreach (IDecompressedLine l in unfilteredLines)
            {
                // A compressedLine has only one return and does not need any filtering, because it is the
                // mixed pixel filter itself. Therefore all other filters are skipped.
                // Only the filtered Flag is set.
                var line = l as P20CompressedLine;
                // Compressed lines are yielded immediately with Filtered set. They do not count
                // toward numAz and never enter the batch.
                if (line != null)
                {
                    line.Filtered = true;

                    yield return line;

                    continue;
                }

                // Every line that is not a P20CompressedLine must implement IP20DecompressedLine;
                // otherwise the as-cast yields null.
                var p20Line = l as IP20DecompressedLine;

                // Declared inside the loop body, so each iteration's lambdas capture their own
                // line and not a shared one.
                var mixedPixelLine = new MixedPixelLine();

                noiseMappingRoutine = () =>
                {
                    MarvinFilter.MapNoise(mixedPixelLine, deviceType);

                    mixedPixelLine.State = MixedPixelLine.States.NoiseMappingDone;
                };

                estimateNumberMixedPixelRoutine = () =>
                {
                    MarvinFilter.EstimateNumberMixedPixel(mixedPixelLine, tVerticalResolution, 
                        deviceType);

                    mixedPixelLine.State = MixedPixelLine.States
                        .NumberMixedPixelEstimated;
                };

                sphericalToCartesianRoutine = () =>
                {
                    MarvinFilter.SphericalToCartesianHds(mixedPixelLine);

                    mixedPixelLine.State = MixedPixelLine.States
                        .CartesianConversionDone;
                };

                // The line takes over the points, azimuths and elevations of the decompressed line.
                mixedPixelLine.Import(p20Line, (uint)(numAz - 1), deviceType);

                // Counts only decompressed lines.
                ++numLines;

                azimuthAngle = azimuthAngle + angleSpacing;

                // The batch stages run once the numAz-th decompressed line has arrived and its
                // task has started. If the source ends earlier, or numAz is at most 0, no
                // mixed-pixel line is ever yielded.
                if (numLines == numAz)
                {
                    done = true;
                }

                // These copies make the task call the delegates built for this iteration, even if
                // the shared variables are reassigned for the next line before the task runs.
                Action mapNoise = noiseMappingRoutine;
                Action estimateNumber = estimateNumberMixedPixelRoutine;
                Action toCartesian = sphericalToCartesianRoutine;
                // One task per line. It leaves State at CartesianConversionDone unless a routine
                // throws, in which case State stays at the last stage that completed.
                runTask(() =>
                {
                    if (useCalibration == true)
                    {
                        // Perform noise removal, and count the number of mixed pixels.
                        mapNoise();
                    }
                    estimateNumber();

                    // Encoder data for current line is now complete so we can convert the polar coordinates (r, theta, phi) to
                    // cartesian coordinates (x, y, z) as they are necessary for the point cloud preparation.
                    toCartesian();
                });

                // The line is registered after its task starts. The dictionary is read only on the
                // enumerating thread, after the waits below.
                mixedPixelLines.Add(mixedPixelLine);
                sMixedPixelLines[mixedPixelLine.LineSpatialIndex] = mixedPixelLine;
                sMaxIndex = Math.Max(sMaxIndex, mixedPixelLine.LineSpatialIndex);

                if (done)
                {
                    // Window half-widths used below are 7 for outliers, 6 for variance, 9 for
                    // bilateral filtering, 3 for dilation, 1 for mixed pixels and 25 for normals
                    // and angles, giving windows of 15, 13, 19, 7, 3 and 51 lines.
                    int tMixedPixelStep = 7;

                    // Wait until all started tasks are finished.
                    lock (spinningLock)
                    {
                        // Monitor.Wait releases the lock while waiting. The loop re-checks the
                        // count after every pulse, because one finished task does not mean all
                        // have finished.
                        while (barrier > 0)
                        {
                            Monitor.Wait(spinningLock);
                        }
                    }

                    // Each stage follows the same pattern: windows are checked on this thread, one
                    // task is started per accepted line, and the wait before the next stage
                    // ensures all of these tasks are done.
                    foreach (MixedPixelLine mp in mixedPixelLines)
                    {
                        MixedPixelLine[] surroundingMixedPixelLines = lineAccessFunc(
                            mp.LineSpatialIndex, (uint)tMixedPixelStep,
                            (m) => (m.State >= MixedPixelLine.States.CartesianConversionDone));

                        // A line whose window is rejected, such as one next to a missing index,
                        // keeps CartesianConversionDone. It then fails the OutliersDetected
                        // filters of later stages and also blocks its neighbours' windows.
                        if (surroundingMixedPixelLines != null)
                        {
                            Action outlierDetectionRoutine = () =>
                            {
                                MarvinFilter.OutlierDetection(surroundingMixedPixelLines,
                                    mp.LineSpatialIndex, (uint)tMixedPixelStep,
                                    deviceType);

                                mp.State = MixedPixelLine.States.OutliersDetected;
                            };

                            runTask(outlierDetectionRoutine);
                        }
                    }

                    // Half-width for the variance stage, which needs neighbours whose State is at
                    // least OutliersDetected.
                    int tMixedPixelObsoleteStep = 6;

                    lock (spinningLock)
                    {
                        while (barrier > 0)
                        {
                            Monitor.Wait(spinningLock);
                        }
                    }

                    // Variance reads outlier results, so it starts only after the wait above.
                    foreach (MixedPixelLine mp in mixedPixelLines)
                    {
                        MixedPixelLine[] surroundingMixedPixelLines = lineAccessFunc(
                            mp.LineSpatialIndex, (uint)tMixedPixelObsoleteStep,
                            (m) => (m.State >= MixedPixelLine.States.OutliersDetected));

                        if (surroundingMixedPixelLines != null)
                        {
                            Action variacneCalculateRoutine = () =>
                            {
                                MarvinFilter.Variance(surroundingMixedPixelLines, mp.LineSpatialIndex,
                                    (uint)tMixedPixelObsoleteStep);

                                mp.State = MixedPixelLine.States.VarianceCalculated;
                            };

                            runTask(variacneCalculateRoutine);
                        }
                    }

                    // Half-width and range threshold for the bilateral stage and the mixed-pixel
                    // stage; the threshold is passed unchanged to MixedPixelAlgoQ2.
                    int tLookUpMixedPixelStep = 9;
                    double tRangeBadPointDarkNotMphase = 20;

                    lock (spinningLock)
                    {
                        while (barrier > 0)
                        {
                            Monitor.Wait(spinningLock);
                        }
                    }

                    // Uses the same OutliersDetected filter as the variance stage but a wider
                    // window of 19 lines.
                    foreach (MixedPixelLine mp in mixedPixelLines)
                    {
                        MixedPixelLine[] surroundingMixedPixelLines = lineAccessFunc(
                            mp.LineSpatialIndex, (uint)tLookUpMixedPixelStep,
                            (m) => (m.State >= MixedPixelLine.States.OutliersDetected));

                        if (surroundingMixedPixelLines != null)
                        {
                            Action bilateralFilterRoutine = () =>
                            {
                                MarvinFilter.BilateralFilter(surroundingMixedPixelLines,
                                    mp.LineSpatialIndex, (uint)tLookUpMixedPixelStep,
                                    tVerticalResolution, deviceType);

                                mp.State = MixedPixelLine.States.BilateralFilteringDone;
                            };

                            runTask(bilateralFilterRoutine);
                        }
                    }

                    // Half-width for the dilation stage, with a window of 7 lines.
                    int tDilateWidth = 3;

                    lock (spinningLock)
                    {
                        while (barrier > 0)
                        {
                            Monitor.Wait(spinningLock);
                        }
                    }

                    foreach (MixedPixelLine mp in mixedPixelLines)
                    {
                        MixedPixelLine[] surroundingMixedPixelLines = lineAccessFunc(
                            mp.LineSpatialIndex, (uint)tDilateWidth,
                            (m) => (m.State >= MixedPixelLine.States.OutliersDetected));

                        if (surroundingMixedPixelLines != null)
                        {
                            Action dilateRoutine = () =>
                            {
                                MarvinFilter.Dilate(surroundingMixedPixelLines, mp.LineSpatialIndex,
                                    (uint)tDilateWidth);

                                mp.State = MixedPixelLine.States.DilationDone;
                            };

                            runTask(dilateRoutine);
                        }
                    };

                    // A half-width of 1 means the mixed-pixel step sees only the line and its two
                    // direct neighbours.
                    int tMixedPixelAlgoStep = 1;

                    lock (spinningLock)
                    {
                        while (barrier > 0)
                        {
                            Monitor.Wait(spinningLock);
                        }
                    }

                    foreach (MixedPixelLine mp in mixedPixelLines)
                    {
                        // Both conditions test the same State value, so the window passes when
                        // State is at or beyond the later of the two in enum order.
                        MixedPixelLine[] surroundingMixedPixelLines = lineAccessFunc(
                            mp.LineSpatialIndex, (uint)tMixedPixelAlgoStep,
                            (m) => (m.State >= MixedPixelLine.States.BilateralFilteringDone &&
                            m.State >= MixedPixelLine.States.VarianceCalculated));

                        if (surroundingMixedPixelLines != null)
                        {
                            Action mixedPixelFilterRoutine = () =>
                            {
                                MarvinFilter.MixedPixelAlgoQ2(surroundingMixedPixelLines,
                                    mp.LineSpatialIndex, (uint)tMixedPixelAlgoStep,
                                    useCalibration, useNormals,
                                    tRangeBadPointDarkNotMphase);

                                mp.State = MixedPixelLine.States.MixedPixelFiltered;
                            };

                            runTask(mixedPixelFilterRoutine);
                        }
                    };

                    // This half-width of 25 serves both the normals and the angle stages.
                    int tFlatPointsThreshold = 25;

                    lock (spinningLock)
                    {
                        while (barrier > 0)
                        {
                            Monitor.Wait(spinningLock);
                        }
                    }

                    // Normals are computed only when Item2 is set; this branch has its own wait,
                    // so the angle stage sees finished normals.
                    if (useNormals)
                    {
                        foreach (MixedPixelLine mp in mixedPixelLines)
                        {
                            MixedPixelLine[] surroundingMixedPixelLines = lineAccessFunc(
                                mp.LineSpatialIndex, (uint)tFlatPointsThreshold,
                                (m) => (m.State >= MixedPixelLine.States.MixedPixelFiltered));

                            if (surroundingMixedPixelLines != null)
                            {
                                Action calculateNormalsMeshRoutine = () =>
                                {
                                    MarvinFilter.CalculateNormalsMesh(surroundingMixedPixelLines,
                                        mp.LineSpatialIndex, (uint)tFlatPointsThreshold);

                                    mp.State = MixedPixelLine.States.NormalsCalculated;
                                };
                                runTask(calculateNormalsMeshRoutine);
                            }
                        };

                        lock (spinningLock)
                        {
                            while (barrier > 0)
                            {
                                Monitor.Wait(spinningLock);
                            }
                        }
                    }

                    foreach (MixedPixelLine mp in mixedPixelLines)
                    {
                        // Without normals, the angle stage only needs MixedPixelFiltered; with
                        // normals it also needs NormalsCalculated.
                        MixedPixelLine[] surroundingMixedPixelLines = lineAccessFunc(
                            mp.LineSpatialIndex, (uint)tFlatPointsThreshold,
                            (m) => (m.State >= MixedPixelLine.States.MixedPixelFiltered && (!useNormals ||
                                m.State >= MixedPixelLine.States.NormalsCalculated)));

                        if (surroundingMixedPixelLines != null)
                        {
                            Action calculateAnglesRoutine = () =>
                            {
                                MarvinFilter.CalculateAngles(surroundingMixedPixelLines,
                                    mp.LineSpatialIndex, (uint)tFlatPointsThreshold);

                                mp.State = MixedPixelLine.States.AnglesCalculated;
                            };
                            runTask(calculateAnglesRoutine);
                        }
                    }

                    lock (spinningLock)
                    {
                        while (barrier > 0)
                        {
                            Monitor.Wait(spinningLock);
                        }
                    }

                    // Checked after the last wait and before any output, so an exception in any
                    // stage discards the whole batch.
                    if (spinningExceptions.Count > 0)
                    {
                        throw new AggregateException(spinningExceptions);
                    }

                    // Lines are exported in arrival order. The break then ends the iterator, so
                    // source lines after the batch, including compressed ones, are never read.
                    foreach (MixedPixelLine mp in mixedPixelLines)
                    {
                        yield return mp.Export();
                    }

                    break;
                }
            }
        }

        #endregion public methods

        #region private members

        /// <summary>
        /// ScannerType.HDS6000 keeps the angle; every other type flips its sign, so 0.004 becomes
        /// -0.004.
        /// </summary>
        private static double direction(double direction, ScannerType deviceType)
        {
            if (deviceType == ScannerType.HDS6000)
            {
                return direction;
            }
            else
            {
                return -direction;
            }
        }

        /// <summary>
        /// ScannerType.HDS6000 keeps the elevation; other types map it to -(π/2 + e), so 0.1
        /// becomes about -1.6708.
        /// </summary>
        private static double elevation(double elevation, ScannerType deviceType)
        {
            if (deviceType == ScannerType.HDS6000)
            {
                return elevation;
            }
            else
            {
                return -(Math.PI / 2 + elevation);
            }
        }

        #endregion private members
    }

}
