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

        /// <Summary>
        /// Iterator that takes some decompressed lines to create a multishot measurement. Before, 
        /// between and after every line a "dummy" line was included to show where data was missing
        /// </Summary>
        /// <param name="lines">Decompressed Lines, which need filling.</param>
        /// <param name="span">Missing lines before and after, which are not repeated over.</param>
        /// <param name="maxLineNumber">Maximum number of lines reported by the device so far.</param>
        ///
        public static IEnumerable<IDecompressedLine> FillUp(this IEnumerable<IDecompressedLine> lines, int span, int maxLineNumber)
        {
            // Overwritten by every input line, so dummies copy the sizes of the last line read, or
            // 0 when the input is empty.
            int numElevs = 0;
            int numReturns = 0;
            // Grows only through Math.Max from 0, so face-II indices are treated as non-negative.
            int lastIndexOfFaceTwo = 0;
            // -1 marks that no face-II line has been seen.
            int firstIndexOfFaceTwo = -1;
            // Stays 0 without face-I lines, so on empty input the single-face tail starts at index
            // 1; maxLineNumber 8 and span 2 give dummies 1..3.
            int maxIndexOfFaceOne = 0;
            // Turned on by the first face-II line; it decides which fill rules run once the input
            // is exhausted.
            bool multiFace = false;

            // Input lines are passed on unchanged and in order; all dummies come after the last of
            // them.
            foreach (IDecompressedLine l in lines)
            {
                // Checked per element as enumeration reaches it; a null element also fails the
                // is-test and throws.
                if (!(l is P20DecompressedLine)) throw new Exception("Unexptected type of line");

                P20DecompressedLine line = (P20DecompressedLine)l;

                numElevs = line.NumElevations;
                numReturns = line.NumReturns;

                if (line.LineFace == Face.I)
                {
                    // Order-independent maximum of the face-I indices.
                    maxIndexOfFaceOne = Math.Max(maxIndexOfFaceOne, line.LineSpatialIndex);
                }
                else if (line.LineFace == Face.II)
                {
                    multiFace = true;
                    // Order-independent minimum of the face-II indices, seeded by the first
                    // face-II line.
                    if (firstIndexOfFaceTwo == -1 || line.LineSpatialIndex < firstIndexOfFaceTwo)
                    {
                        firstIndexOfFaceTwo = line.LineSpatialIndex;
                    }
                    // The trailing fill starts after the largest face-II index.
                    lastIndexOfFaceTwo = Math.Max(lastIndexOfFaceTwo, line.LineSpatialIndex);
                }
                else
                {
                    // Any other face value aborts the enumeration.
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
                // The gap fill needs at least one free index between the faces; maxIndexOfFaceOne
                // 10 with firstIndexOfFaceTwo 11 skips it.
                if (maxIndexOfFaceOne + 1 < firstIndexOfFaceTwo)
                {
                    // With maxIndexOfFaceOne 10, firstIndexOfFaceTwo 30 and span 5: fillStart 11
                    // and fillEnd min(29, 16) = 16, so the inclusive loop yields dummies 11..16.
                    // The guard makes maxIndexOfFaceOne + 1 the smaller operand of the Min.
                    int fillStart = Math.Min(firstIndexOfFaceTwo - 1, maxIndexOfFaceOne + 1);
                    int fillEnd = Math.Min(firstIndexOfFaceTwo - 1, fillStart + span);
                    for (int i = fillStart; i <= fillEnd; i++)
                    {
                        // LineFace is not set on these dummies; they take the last line's sizes
                        // and are marked dummy for WithoutDummyLines.
                        P20DecompressedLine dummyLine = new P20DecompressedLine(numElevs, numReturns);

                        dummyLine.LineSpatialIndex = i;

                        dummyLine.MarkAllPointsDummy();

                        yield return dummyLine;
                    }
                    // Same example, maxLineNumber at least 29: fillStartEnd = min(maxLineNumber,
                    // max(17, 29)) = 29 and fillStopBegin = max(24, 17) = 24. The lower bound
                    // fillEnd + 1 prevents overlap with the first block.
                    int fillStartEnd = Math.Min(maxLineNumber, Math.Max(fillEnd + 1, firstIndexOfFaceTwo - 1));
                    int fillStopBegin = Math.Max(fillStartEnd - span, fillEnd + 1);
                    // The block before face two is added whenever indices remain before the first
                    // face-II line. Here 24 < 29, so dummies 24..28 are produced.
                    if (fillStopBegin < fillStartEnd)
                    {
                        // Exclusive end: fillStartEnd is not produced here, and indices 17..23
                        // stay unfilled in the example.
                        for (int i = fillStopBegin; i < fillStartEnd; i++)
                        {
                            P20DecompressedLine dummyLine = new P20DecompressedLine(numElevs, numReturns);

                            dummyLine.LineSpatialIndex = i;

                            dummyLine.MarkAllPointsDummy();

                            yield return dummyLine;
                        }

                    }


                }
                // Tail after face two: lastIndexOfFaceTwo 50, maxLineNumber 100 and span 5 give
                // dummies 51..56. The strict comparison means lastIndexOfFaceTwo 99 with
                // maxLineNumber 100 adds none.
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
                // Single-face tail, capped at maxLineNumber inclusive: maxIndexOfFaceOne 90,
                // maxLineNumber 93 and span 5 give dummies 91..93.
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

        /// <Summary>
        /// Iterator that passes on the lines and includes "dummy" lines between the last line of
        /// face one and the first line of face two, and after the last line up to the maximum line number.
        /// </Summary>
        /// <param name="lines">Decompressed Lines, which need filling.</param>
        /// <param name="maxLineNumber">Maximum number of lines reported by the device so far.</param>
        /// <returns>Lines including the dummy lines.</returns>
        public static IEnumerable<IDecompressedLine> FillUpUntilMaxLineNumber(this IEnumerable<IDecompressedLine> lines, int maxLineNumber)
        {
            // Sizes for dummies come from the most recent line read, so gap dummies match the
            // first face-II line and tail dummies match the last line.
            int numElevs = 0;
            int numReturns = 0;
            int maxIndexOfFaceOne = 0;
            int maxIndexOfFaceTwo = 0;
            // Guards the gap fill so it happens at most once, at the first face-II line.
            bool faceTwoStarted = false;

            foreach (IDecompressedLine l in lines)
            {
                P20DecompressedLine line = l as P20DecompressedLine;
                // Other types and null elements both make the as-cast return null and throw.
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
                            P20DecompressedLine dummyLine = new P20DecompressedLine(numElevs, numReturns) { LineSpatialIndex = i };

                            dummyLine.MarkAllPointsDummy();

                            yield return dummyLine;
                        }
                        // Later face-II lines skip the gap fill even if their index is lower.
                        faceTwoStarted = true;
                    }
                    maxIndexOfFaceTwo = Math.Max(maxIndexOfFaceTwo, line.LineSpatialIndex);
                }
                else
                {
                    throw new Exception("Unexpected face");
                }

                // The real line follows its gap dummies, so output stays ordered by index when the
                // input is.
                yield return line;
            }

            int lastIndex = faceTwoStarted ? maxIndexOfFaceTwo : maxIndexOfFaceOne;
            if (lastIndex < maxLineNumber)
            {
                Face face = faceTwoStarted ? Face.II : Face.I;
                for (int i = lastIndex + 1; i <= maxLineNumber; i++)
                {
                    P20DecompressedLine dummyLine = new P20DecompressedLine(numElevs, numReturns) { LineSpatialIndex = i, LineFace = face };

                    dummyLine.MarkAllPointsDummy();

                    yield return dummyLine;
                }
            }
        }

        /// <Summary>
        /// Gets all the lines but the dummy lines
        /// </Summary>
        /// <param name="lines">Enumeration of lines</param>
        /// <returns>Lines without dummy lines</returns>
        public static IEnumerable<IDecompressedLine> WithoutDummyLines(this IEnumerable<IDecompressedLine> lines)
        {
            // Lazy filter keeping every P20DecompressedLine whose IsDummy() is false; any other
            // element, including null, throws on reaching it.
            foreach (IDecompressedLine l in lines)
            {
                if (!(l is P20DecompressedLine)) throw new Exception("Unexptected type of line");

                var line = (P20DecompressedLine)l;

                if (!line.IsDummy()) yield return line;
            }
        }

        /// <Summary>
        /// Takes the decompressed lines and converts them into MixedPixelLines.
        /// All pixels are passed on in the mixed pixel filters. Numbers of returns
        /// is reduced to one but not the number of pixels.
        /// </Summary>
        /// <param name="unfilteredLines">decompressed lines</param>
        /// <param name="filterConfiguration">Parameters for the filter settings.</param>
        /// <param name="numAz">Number of azimuth angles</param>
        /// <param name="angleSpacing">Distance between 2 azimuth angles in rad</param>
        /// <returns>Setting the "filtered"-Flag to the scanData.</returns>
        public static IEnumerable<IDecompressedLine> ToMixedPixelLineIterator(this IEnumerable<IDecompressedLine> unfilteredLines,
            Tuple<bool, bool, double, ScannerType> filterConfiguration, int numAz, double angleSpacing)
        {
            // Item1 turns on noise mapping and goes to MixedPixelAlgoQ2, Item2 turns on the
            // normals stage, Item3 is the vertical resolution, Item4 the scanner type.
            bool useCalibration = filterConfiguration.Item1;
            bool useNormals = filterConfiguration.Item2;
            ScannerType deviceType = filterConfiguration.Item4;
            double tVerticalResolution = filterConfiguration.Item3;
            // The azimuth given to each line before the increment below: 0 for the first line,
            // then one angleSpacing more per decompressed line.
            double azimuthAngle = 0;

            // Monitor to synchronize access to variables used by multiple threads.
            Object spinningLock = new Object();
            // Number of started tasks not yet finished; it is guarded by spinningLock and is the
            // condition every wait below loops on.
            UInt32 barrier = 0;
            // Exceptions from task actions, collected under the lock and raised together as an
            // AggregateException once the final stage has finished.
            List<Exception> spinningExceptions = new List<Exception>();
            // Spatial index to line, for window lookups; a repeated index overwrites the earlier
            // entry, while mixedPixelLines keeps both.
            Dictionary<UInt32, MixedPixelLine> sMixedPixelLines = new Dictionary<UInt32, MixedPixelLine>();
            // Highest spatial index stored; window positions beyond it are skipped rather than
            // counted as missing.
            UInt32 sMaxIndex = 0;
            // Arrival order of the batch, used for stage iteration and output order.
            List<MixedPixelLine> mixedPixelLines = new List<MixedPixelLine>();

            // Starts a new Task executing 'action'. Increments 'barrier' to keep track
            // of all started Tasks; the Task decrements it again upon exit.
            Func<Action, Task> runTask = (action) =>
            {
                lock (spinningLock)
                {
                    // Counting before Start rules out a waiter seeing zero just before this task
                    // begins.
                    barrier++;
                }

                // define Task from parameter
                Task t = new Task(() =>
                {
                    try
                    {
                        // A throwing action is recorded; finally still decrements and pulses, so
                        // the single waiting enumerator is never left blocked.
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

                // attach Exception handler
                t.ContinueWith((task) =>
                {
                    // Only faults that escape the wrapper reach this log, since the action's own
                    // exceptions are caught inside it.
                    if (task.Exception != null)
                        Trace.TraceEvent(TraceEventType.Error, 0, task.Exception.ToString());
                }, TaskContinuationOptions.OnlyOnFaulted);
                t.Start();

                return t;
            };

            // Supplies 2 * sLookUpStep + 1 MixedPixelLines adjacent to 'aLineNo'.
            // Returns 'null' if one of the lines is not available or does not satisfy 'filter'.
            Func<UInt32, UInt32, Func<MixedPixelLine, bool>, MixedPixelLine[]> lineAccessFunc = (aLineNo, sLookUpStep, filter) =>
            {
                // With aLineNo 2 and step 6: steps 13, and the unchecked uint subtraction wraps so
                // the int cast gives start -4, covering positions -4..8.
                UInt32 steps = sLookUpStep * 2 + 1;
                Int32 start = (Int32)(aLineNo - sLookUpStep);
                for (UInt32 i = 0; i < steps; i++)
                {
                    Int32 position = start + (Int32)i;
                    if (position < 0 || position > (Int32)sMaxIndex)
                        continue;
                    MixedPixelLine l;
                    // Positions outside 0..sMaxIndex are skipped, but a hole inside that range, or
                    // a neighbour failing the filter, makes the whole window null, and the line is
                    // skipped for that stage.
                    if (!sMixedPixelLines.TryGetValue((UInt32)position, out l))
                        return null;
                    if (!filter(l))
                        return null;
                }

                // Filled only after validation; slot i maps to aLineNo - step + i, and slots
                // outside the scan, such as slots 0..3 above, remain null.
                MixedPixelLine[] surroundingLines = new MixedPixelLine[steps];
                start = (Int32)(aLineNo - sLookUpStep);
                for (UInt32 i = 0; i < steps; i++)
                {
                    Int32 position = start + (Int32)i;
                    if (position < 0 || position > (Int32)sMaxIndex)
                        continue;
                    surroundingLines[i] = sMixedPixelLines[(UInt32)position];
                }
                return surroundingLines;
            };

            // Shared across iterations and reassigned per line; the tasks use per-iteration
            // copies.
            Action noiseMappingRoutine;
            Action estimateNumberMixedPixelRoutine;
            Action sphericalToCartesianRoutine;

            UInt32 numLines = 0;

            bool done = false;

            // Compressed lines stream through; decompressed lines accumulate until numAz of them
            // have arrived.
            foreach (IDecompressedLine l in unfilteredLines)
            {
                // A compressedLine has only one return and does not need any filtering, because it is the
                // mixed pixel filter itself. Therefore all other filters are skipped.
                // Only the filtered Flag is set.
                var line = l as P20CompressedLine;
                // Only Filtered is set on compressed lines; they skip every stage and do not count
                // toward numAz.
                if (line != null)
                {
                    line.Filtered = true;

                    yield return line;

                    continue;
                }

                // Non-compressed lines must implement IP20DecompressedLine, since the as-cast
                // returns null otherwise.
                var p20Line = l as IP20DecompressedLine;

                // Arrays are sized from the source line so the copy loops below stay in bounds.
                var mixedPixelLine = new MixedPixelLine(p20Line.NumElevations, p20Line.NumReturns);

                noiseMappingRoutine = () =>
                {
                    MarvinFilter.MapNoise(mixedPixelLine, deviceType);

                    mixedPixelLine.State = MixedPixelLine.States.NoiseMappingDone;
                };

                estimateNumberMixedPixelRoutine = () =>
                {
                    MarvinFilter.EstimateNumberMixedPixel(mixedPixelLine, tVerticalResolution, deviceType);

                    mixedPixelLine.State = MixedPixelLine.States.NumberMixedPixelEstimated;
                };

                sphericalToCartesianRoutine = () =>
                {
                    MarvinFilter.SphericalToCartesianHds(mixedPixelLine);

                    mixedPixelLine.State = MixedPixelLine.States.CartesianConversionDone;
                };

                mixedPixelLine.TimeStamp = p20Line.TimeStamp;
                // Uses the accumulated angle before the increment: with angleSpacing 0.002, the
                // third decompressed line gets 0.004, stored as -0.004 unless the device is
                // ScannerType.HDS6000.
                mixedPixelLine.AzimuthAngle = (float)direction(azimuthAngle, deviceType);
                mixedPixelLine.LineSpatialIndex = p20Line.LineSpatialIndex;
                mixedPixelLine.EncoderStatus = p20Line.EncoderStatus;

                // Copies per elevation, then per return; the range arrays are indexed [return,
                // elevation], so 2 returns and 3 elevations copy 6 entries into each array.
                for (int eDx = 0; eDx < p20Line.NumElevations; ++eDx)
                {
                    // For types other than ScannerType.HDS6000, an elevation of 0.1 is stored as
                    // -(π/2 + 0.1), about -1.6708.
                    mixedPixelLine.ElevationAngles[eDx] = (float)elevation(p20Line.ElevationAngles[eDx], deviceType);
                    mixedPixelLine.ElevationIndices[eDx] = p20Line.ElevationIndices[eDx];

                    for (int rDx = 0; rDx < p20Line.NumReturns; ++rDx)
                    {
                        mixedPixelLine.RangeData[rDx, eDx] = p20Line.Ranges[rDx, eDx];
                        mixedPixelLine.RangeQuality[rDx, eDx] = p20Line.RangeQuality[rDx, eDx];
                        mixedPixelLine.Intensities[rDx, eDx] = p20Line.Intensities[rDx, eDx];
                        mixedPixelLine.RangeFlag[rDx, eDx] = p20Line.PointFlags[rDx, eDx];
                    }
                }

                // Counts decompressed lines only.
                ++numLines;

                azimuthAngle = azimuthAngle + angleSpacing;

                // The stages start once the numAz-th decompressed line has been copied; a shorter
                // source, or numAz at most 0, yields no mixed-pixel lines.
                if (numLines == numAz)
                {
                    done = true;
                }

                // Copying the shared delegates pins this iteration's routines for the task, even
                // if the variables are reassigned before it runs.
                Action noiseRoutine = noiseMappingRoutine;
                Action estimateRoutine = estimateNumberMixedPixelRoutine;
                Action cartesianRoutine = sphericalToCartesianRoutine;
                // After this task, State is CartesianConversionDone unless a routine threw,
                // leaving it at the last completed step.
                runTask(() =>
                {
                    if (useCalibration == true)
                    {
                        // Perform noise removal, and count the number of mixed pixels.
                        noiseRoutine();
                    }
                    estimateRoutine();

                    // Encoder data for current line is now complete so we can convert the polar coordinates (r, theta, phi) to
                    // cartesian coordinates (x, y, z) as they are necessary for the point cloud preparation.
                    cartesianRoutine();
                });

                // Registered on the enumerating thread; windows are only looked up here after all
                // per-line tasks have finished.
                mixedPixelLines.Add(mixedPixelLine);
                sMixedPixelLines[mixedPixelLine.LineSpatialIndex] = mixedPixelLine;
                sMaxIndex = Math.Max(sMaxIndex, mixedPixelLine.LineSpatialIndex);

                if (done)
                {
                    // Windows below span 15 lines for outliers, 13 for variance, 19 for bilateral
                    // filtering, 7 for dilation, 3 for mixed pixels and 51 for normals and angles.
                    int tMixedPixelStep = 7;

                    // Wait until all started tasks are finished.
                    lock (spinningLock)
                    {
                        // Monitor.Wait gives up the lock until a pulse, and the loop re-checks,
                        // since one pulse signals a single finished task.
                        while (barrier > 0)
                            Monitor.Wait(spinningLock);
                    }

                    // A line whose outlier window fails keeps CartesianConversionDone and
                    // therefore fails every later filter, dropping out of all following stages.
                    foreach (MixedPixelLine mp in mixedPixelLines)
                    {
                        MixedPixelLine[] surroundingMixedPixelLines = lineAccessFunc(mp.LineSpatialIndex,
                            (uint)tMixedPixelStep, (m) => m.State >= MixedPixelLine.States.CartesianConversionDone);

                        if (surroundingMixedPixelLines != null)
                        {
                            Action outlierDetectionRoutine = () =>
                            {
                                MarvinFilter.OutlierDetection(surroundingMixedPixelLines, mp.LineSpatialIndex,
                                    (uint)tMixedPixelStep, deviceType);

                                mp.State = MixedPixelLine.States.OutliersDetected;
                            };

                            runTask(outlierDetectionRoutine);
                        }
                    }

                    int tMixedPixelObsoleteStep = 6;

                    lock (spinningLock)
                    {
                        while (barrier > 0)
                            Monitor.Wait(spinningLock);
                    }

                    // Needs finished outlier detection on every neighbour in a 13-line window.
                    foreach (MixedPixelLine mp in mixedPixelLines)
                    {
                        MixedPixelLine[] surroundingMixedPixelLines = lineAccessFunc(mp.LineSpatialIndex,
                            (uint)tMixedPixelObsoleteStep, (m) => m.State >= MixedPixelLine.States.OutliersDetected);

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

                    int tLookUpMixedPixelStep = 9;
                    double tRangeBadPointDarkNotMphase = 20;

                    lock (spinningLock)
                    {
                        while (barrier > 0)
                            Monitor.Wait(spinningLock);
                    }

                    // Same prerequisite as variance but a 19-line window; it runs after the
                    // variance tasks are done.
                    foreach (MixedPixelLine mp in mixedPixelLines)
                    {
                        MixedPixelLine[] surroundingMixedPixelLines = lineAccessFunc(mp.LineSpatialIndex,
                            (uint)tLookUpMixedPixelStep, (m) => m.State >= MixedPixelLine.States.OutliersDetected);

                        if (surroundingMixedPixelLines != null)
                        {
                            Action bilateralFilterRoutine = () =>
                            {
                                MarvinFilter.BilateralFilter(surroundingMixedPixelLines, mp.LineSpatialIndex,
                                    (uint)tLookUpMixedPixelStep, tVerticalResolution, deviceType);

                                mp.State = MixedPixelLine.States.BilateralFilteringDone;
                            };

                            runTask(bilateralFilterRoutine);
                        }
                    }

                    int tDilateWidth = 3;

                    lock (spinningLock)
                    {
                        while (barrier > 0)
                            Monitor.Wait(spinningLock);
                    }

                    // Starts after the bilateral wait, with a 7-line window.
                    foreach (MixedPixelLine mp in mixedPixelLines)
                    {
                        MixedPixelLine[] surroundingMixedPixelLines = lineAccessFunc(mp.LineSpatialIndex,
                            (uint)tDilateWidth, (m) => m.State >= MixedPixelLine.States.OutliersDetected);
                        if (surroundingMixedPixelLines != null)
                        {
                            Action dilateRoutine = () =>
                            {
                                MarvinFilter.Dilate(surroundingMixedPixelLines, mp.LineSpatialIndex, (uint)tDilateWidth);

                                mp.State = MixedPixelLine.States.DilationDone;
                            };

                            runTask(dilateRoutine);
                        }
                    };

                    int tMixedPixelAlgoStep = 1;

                    lock (spinningLock)
                    {
                        while (barrier > 0)
                            Monitor.Wait(spinningLock);
                    }

                    foreach (MixedPixelLine mp in mixedPixelLines)
                    {
                        // Both tests read one State value, so the check passes when State is at or
                        // past whichever of the two comes later in enum order.
                        MixedPixelLine[] surroundingMixedPixelLines = lineAccessFunc(mp.LineSpatialIndex,
                            (uint)tMixedPixelAlgoStep, (m) => (m.State >= MixedPixelLine.States.BilateralFilteringDone &&
                            m.State >= MixedPixelLine.States.VarianceCalculated));
                        if (surroundingMixedPixelLines != null)
                        {
                            Action mixedPixelFilterRoutine = () =>
                            {
                                MarvinFilter.MixedPixelAlgoQ2(surroundingMixedPixelLines, mp.LineSpatialIndex,
                                    (uint)tMixedPixelAlgoStep, useCalibration, useNormals, tRangeBadPointDarkNotMphase);

                                mp.State = MixedPixelLine.States.MixedPixelFiltered;
                            };

                            runTask(mixedPixelFilterRoutine);
                        }
                    };

                    int tFlatPointsThreshold = 25;

                    lock (spinningLock)
                    {
                        while (barrier > 0)
                            Monitor.Wait(spinningLock);
                    }

                    // The normals stage runs only with Item2 set and is followed by its own wait,
                    // so angles see finished normals.
                    if (useNormals)
                    {
                        foreach (MixedPixelLine mp in mixedPixelLines)
                        {
                            MixedPixelLine[] surroundingMixedPixelLines = lineAccessFunc(mp.LineSpatialIndex,
                                (uint)tFlatPointsThreshold, (m) => m.State >= MixedPixelLine.States.MixedPixelFiltered);
                            if (surroundingMixedPixelLines != null)
                            {
                                Action calculateNormalsMeshRoutine = () =>
                                {
                                    MarvinFilter.CalculateNormalsMesh(surroundingMixedPixelLines, mp.LineSpatialIndex,
                                        (uint)tFlatPointsThreshold);

                                    mp.State = MixedPixelLine.States.NormalsCalculated;
                                };
                                runTask(calculateNormalsMeshRoutine);
                            }
                        };

                        lock (spinningLock)
                        {
                            while (barrier > 0)
                                Monitor.Wait(spinningLock);
                        }
                    }

                    foreach (MixedPixelLine mp in mixedPixelLines)
                    {
                        // Without normals, MixedPixelFiltered alone admits a neighbour; with
                        // normals, NormalsCalculated is also required.
                        MixedPixelLine[] surroundingMixedPixelLines = lineAccessFunc(mp.LineSpatialIndex,
                            (uint)tFlatPointsThreshold, (m) => m.State >= MixedPixelLine.States.MixedPixelFiltered &&
                            (!useNormals || m.State >= MixedPixelLine.States.NormalsCalculated));
                        if (surroundingMixedPixelLines != null)
                        {
                            Action calculateAnglesRoutine = () =>
                            {
                                MarvinFilter.CalculateAngles(surroundingMixedPixelLines, mp.LineSpatialIndex,
                                    (uint)tFlatPointsThreshold);

                                mp.State = MixedPixelLine.States.AnglesCalculated;
                            };
                            runTask(calculateAnglesRoutine);
                        }
                    }

                    lock (spinningLock)
                    {
                        while (barrier > 0)
                            Monitor.Wait(spinningLock);
                        // Thrown while holding the lock; leaving the lock statement through the
                        // exception releases it. No line of the batch is yielded.
                        if (spinningExceptions.Count > 0)
                            throw new AggregateException(spinningExceptions);
                    }

                    foreach (MixedPixelLine mp in mixedPixelLines)
                    {
                        // The lines are yielded as MixedPixelLine objects themselves, in arrival
                        // order.
                        yield return mp;
                    }

                    // Ends the iterator after one batch; source lines after the numAz-th
                    // decompressed line are never enumerated.
                    break;
                }
            }
        }

        #endregion public methods
    }

}
