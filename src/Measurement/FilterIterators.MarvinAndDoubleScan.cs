using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Alrinor.Scanning.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Alrinor.Scanning.Measurement
{
    public static partial class FilterIterators
    {
        /// <summary>
        /// This filter enables a filtering process by directly connecting to the equipment without having to store all the data ahead.
        /// </summary>
        /// <param name="unfilteredLines">Mandatory: Raw lines obtained from the scanner.</param>
        /// <param name="intensity">The filter is disabled if intensity is false.</param>
        /// <param name="range">The filter is disabled if range is false.</param>
        /// <param name="preScan">The RangeIntensity filter will work also with the flag PRE-SCAN included only is this parameter is true.</param>
        /// <param name="minIntensity">Minimum intensity that we can have per PSTP configuration.</param>
        /// <returns>Filtered lines by Marvin Filter.</returns>
        public static IEnumerable<IDecompressedLine> FilterMarvinRangeIntensityLines(IEnumerable<IDecompressedLine> unfilteredLines, bool intensity, bool range, bool preScan, int minIntensity)
        {
            var filterConfiguration = Tuple.Create(intensity, range, preScan, minIntensity);
            return FilterMarvinRangeIntensityLines(unfilteredLines, filterConfiguration);
        }

        private static IEnumerable<IDecompressedLine> FilterMarvinRangeIntensityLines(IEnumerable<IDecompressedLine> unfilteredLines, Tuple<bool, bool, bool, int> filterConfiguration)
        {
            //-------------------------------------------------------------------------------
            var outputBuffer = new ConcurrentQueue<IDecompressedLine>();
            var outputBufferDataAvailableEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            int filterBufferSize = 14;
            var lineCatalogue = new Dictionary<int, IDecompressedLine[]>();
            var batchLines = new List<IDecompressedLine>();
            // This starts true so that the loop runs and launches the first filter task.
            bool moreInputLines = true;
            EventWaitHandle waitForSinkNotBusy = new EventWaitHandle(false, EventResetMode.AutoReset);
            EventWaitHandle waitForNoNewDataAvailable = new EventWaitHandle(true, EventResetMode.AutoReset);
            //-------------------------------------------------------------------------------
            Task enumeratorTask = new Task(() => { });
            // This initial empty task only gives the first enumeratorTask.Wait() below something
            // finished to wait on.
            enumeratorTask.ContinueWith(
                task => { if (task.Exception != null) { Trace.TraceEvent(TraceEventType.Error, 0, task.Exception.ToString()); } },
                TaskContinuationOptions.OnlyOnFaulted);
            enumeratorTask.Start();
            var unfilteredLinesEnumerator = unfilteredLines.GetEnumerator();
            Action filterAction = () =>
            {
                var LineSpatialIndexList = new ConcurrentBag<int>();
                var filter = new P20DataFilter(filterConfiguration);
                bool generateEmptyIfNeeded = filterConfiguration.Item3;
                // Each run reads a fresh batch and rebuilds the catalogue, so its result also
                // decides whether the consumer loop keeps starting runs; false means the source is
                // exhausted.
                moreInputLines = FillLineCatalogue(unfilteredLinesEnumerator, lineCatalogue, batchLines, filterBufferSize);
                Parallel.ForEach(lineCatalogue, lineCatalogueItem =>
                {
                    IDecompressedLine[] neighbours = lineCatalogueItem.Value;
                    // A line gets filtered only when all seven slots are filled. Only the first
                    // three and last three lines of the scan lack neighbours, since each batch
                    // keeps the lines at its edges for the next one.
                    if (!neighbours.Contains(null))
                    {
                        IDecompressedLine filteredMarvinLine = filter.FilterLine(neighbours);
                        LineSpatialIndexList.Add(filteredMarvinLine.LineSpatialIndex);
                        outputBuffer.Enqueue(filteredMarvinLine);
                        outputBufferDataAvailableEvent.Set();
                        return;
                    }
                    // The preScan flag decides whether incomplete lines are replaced by empty
                    // lines. When it is false, those lines are dropped from the output altogether.
                    if (generateEmptyIfNeeded)
                    {
                        // Slot 3 is the line itself; the other slots are its neighbours, and only
                        // they can be null.
                        IDecompressedLine tmp = neighbours[3];

                        // PSTP preScan line.
                        // This line should be skipped; create an empty line to use in its place.
                        var range = new float[tmp.Range.Length];
                        var intensity = new float[tmp.Range.Length];
                        for (int i = 0; i < range.Length; ++i)
                        {
                            // Both range and intensity are filled with -1, so the placeholder
                            // keeps the original line's length and spatial index but carries no
                            // measurement.
                            range[i] = -1;
                            intensity[i] = P20DecompressedLine.InvalidIntensity;
                        }
                        var line = tmp.ShallowCopy();
                        line.Range = range;
                        line.Intensity = intensity;
                        LineSpatialIndexList.Add(line.LineSpatialIndex);
                        outputBuffer.Enqueue(line);
                        outputBufferDataAvailableEvent.Set();
                    }
                });
            };
            AggregateException filterException = null;
            //Awaits events that signal what must be done: either start more filtering or stop.
            var registerAndContinueHandles = new WaitHandle[] { waitForSinkNotBusy, outputBufferDataAvailableEvent, waitForNoNewDataAvailable };
            // The loop keeps going while the source may still have lines or queued results are
            // still waiting; it ends only when both are exhausted.
            while (moreInputLines || !outputBuffer.IsEmpty)
            {
                //If the buffer has enough items there is no need to start more filtering.
                if (outputBuffer.Count < 5)
                {
                    // Only one filter task runs at a time. This wait makes sure the previous batch
                    // has finished before moreInputLines is read and the shared enumerator
                    // and catalogue are reused.
                    enumeratorTask.Wait();
                    if (moreInputLines) //previous filtering task ran to completion.
                    {
                        // This handle is reset before the new task starts and set again by its
                        // completion or fault continuation. A WaitAny below therefore wakes when
                        // the run ends, even if it produced no lines.
                        waitForNoNewDataAvailable.Reset();
                        enumeratorTask = new Task(filterAction);
                        enumeratorTask.Start();
                        enumeratorTask.ContinueWith(
                            task => { filterException = task.Exception; waitForNoNewDataAvailable.Set(); },
                            TaskContinuationOptions.OnlyOnFaulted);
                        enumeratorTask.ContinueWith(
                            task => { waitForNoNewDataAvailable.Set(); },
                            TaskContinuationOptions.OnlyOnRanToCompletion);
                    }
                }
                if (outputBuffer.IsEmpty && moreInputLines)
                {
                    // Blocks until a line is queued or the running batch completes;
                    // waitForSinkNotBusy is never set in this code.
                    WaitHandle.WaitAny(registerAndContinueHandles);//wait for more than 1 event
                }
                if (filterException != null)
                {
                    // The faulted task's first inner exception is rethrown on the consumer's
                    // thread, so the enumeration fails at the caller instead of stalling.
                    throw filterException.InnerException;
                }
                // If a completed batch queued nothing while more input follows, the batch is
                // enlarged by 14 lines so a later run can yield complete lines. This grows the
                // batch without a limit.
                if (outputBuffer.IsEmpty && moreInputLines)
                {
                    filterBufferSize += 14;
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "TraceFilterLines: Increasing filter buffer size to {0} lines", filterBufferSize);
                    continue;
                }
                IDecompressedLine nextFilteresMarvinLine;
                if (outputBuffer.TryDequeue(out nextFilteresMarvinLine))
                {
                    yield return nextFilteresMarvinLine;
                }
            }
            outputBufferDataAvailableEvent.Dispose();
            waitForSinkNotBusy.Dispose();
            //-------------------------------------------------------------------------------
        }

        // Iterator, decompressed lines of both passes as input, merged decompressed lines as output.
        /// <summary>
        /// A double generate of two scans covering same range with different settings.
        /// </summary>
        /// <param name="firstPassLines">An Enumerable&lt;IDecompressedLine&gt; to act on.</param>
        /// <param name="secondPassLines">The second pass lines.</param>
        /// <param name="numAz">Number of azs.</param>
        /// <param name="scannerType">Type of the scanner.</param>
        /// <param name="azThreshold">Threshold for the az.</param>
        /// <returns>Return IEnumerable&lt;IDecompressedLine&gt;.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<IDecompressedLine> DoubleScanMergerFilter(
            this IEnumerable<IDecompressedLine> firstPassLines,
            IEnumerable<IDecompressedLine> secondPassLines,
            int numAz, ScannerType scannerType, float azThreshold)
        {
            //-------------------------------------------------------------------------------
            ScannerType currentType = scannerType;

            Trace.TraceEvent(TraceEventType.Verbose, 0,
                "DoubleScanMergerFilter: scanner {0}", MarvinFilter.ScanningScannerTypeToMarvinFilterScanningType(currentType));
            //-------------------------------------------------------------------------------
            const uint push = 11;

            uint pops = 0;
            var popLock = new object();

            //-------------------------------------------------------------------------------
            List<Tuple<DoubleScanMergerLine, DoubleScanMergerLine>> cache =
                new List<Tuple<DoubleScanMergerLine, DoubleScanMergerLine>>();
            Dictionary<uint, Tuple<DoubleScanMergerLine, DoubleScanMergerLine>> takenFromCache = new Dictionary<uint, Tuple<DoubleScanMergerLine, DoubleScanMergerLine>>();
            // Spatial indices run from 0 to numAz - 1; for example, numAz 360 gives a maximum of
            // 359.
            uint maxSpatialIndex = (uint)(numAz - 1);
            List<Exception> exceptions = new List<Exception>();

            Func<Action, Task> createAndStartTask = (action) =>
            {
                lock (popLock)
                {
                    // pops counts background tasks still running. It goes up before the task
                    // starts, so the main loop never sees zero while work is pending.
                    pops++;
                }
                Task result = new Task(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        lock (popLock)
                        {
                            // Exceptions are gathered here and rethrown as a group by the main
                            // loop after each pass over the cache.
                            exceptions.Add(ex);
                        }
                    }
                    finally
                    {
                        lock (popLock)
                        {
                            pops--;
                            // Wakes the main loop when it is waiting for any task to finish.
                            Monitor.Pulse(popLock);
                        }
                    }
                });
                result.ContinueWith(task => { if (task.Exception != null) { Trace.TraceEvent(TraceEventType.Error, 0, task.Exception.ToString()); } }, TaskContinuationOptions.OnlyOnFaulted);
                result.Start();
                return result;
            };
            //-------------------------------------------------------------------------------
            var firstPassEnumerator = firstPassLines.GetEnumerator();
            var secondPassEnumerator = secondPassLines.GetEnumerator();
            bool firstPassEnd = false, done = false;
            while (!done)
            {
                uint localPops;
                lock (popLock)
                {
                    localPops = pops;
                }
                bool goAhead = false;
                // Each pass moves every cache pair at most one state forward. A pass that changes
                // nothing means the pipeline is either waiting on tasks or has run out of slots.
                foreach (var item in cache)
                {
                    switch (item.Item1.State)
                    {
                        case DoubleScanMergerLine.States.Empty:
                            if (!firstPassEnd)
                            {
                                var firstPassCurrentMoveNextResult = firstPassEnumerator.MoveNext();
                                var secondPassCurrentMoveNextResult = secondPassEnumerator.MoveNext();
                                // The pipeline stops reading as soon as either pass runs out, so
                                // any extra lines in the longer pass are ignored.
                                if (!firstPassCurrentMoveNextResult || !secondPassCurrentMoveNextResult)
                                {
                                    firstPassEnd = true;
                                }
                                else
                                {
                                    item.Item1.State = DoubleScanMergerLine.States.ImportingUnfilteredLine;
                                    item.Item2.State = DoubleScanMergerLine.States.ImportingUnfilteredLine;
                                    ((MixedPixelLine)item.Item1).Import((IP20DecompressedLine)firstPassEnumerator.Current, maxSpatialIndex, currentType);
                                    ((MixedPixelLine)item.Item2).Import((IP20DecompressedLine)secondPassEnumerator.Current, maxSpatialIndex, currentType);
                                    // Add throws if a line with the same spatial index is already
                                    // in flight. An index can be reused only after its pair is
                                    // exported and emptied.
                                    takenFromCache.Add(item.Item1.LineSpatialIndex, item);
                                    item.Item1.State = DoubleScanMergerLine.States.UnfilteredLineImported;
                                    item.Item2.State = DoubleScanMergerLine.States.UnfilteredLineImported;
                                    goAhead = true;
                                }
                            }
                            break;
                        case DoubleScanMergerLine.States.UnfilteredLineImported:
                            item.Item1.State = DoubleScanMergerLine.States.MappingNoise;
                            item.Item2.State = DoubleScanMergerLine.States.MappingNoise;
                            createAndStartTask(() =>
                            {
                                MarvinFilter.MapNoise(item.Item1, currentType);
                                MarvinFilter.MapNoise(item.Item2, currentType);
                                item.Item1.State = DoubleScanMergerLine.States.NoiseMappingDone;
                                item.Item2.State = DoubleScanMergerLine.States.NoiseMappingDone;
                            });
                            goAhead = true;
                            break;
                        case DoubleScanMergerLine.States.NoiseMappingDone:
                            item.Item1.State = DoubleScanMergerLine.States.FilteringDoubleScan;
                            item.Item2.State = DoubleScanMergerLine.States.FilteringDoubleScan;
                            createAndStartTask(() =>
                            {
                                MarvinFilter.DoubleScanFilter(item.Item1, item.Item2, currentType, azThreshold);
                                item.Item1.State = DoubleScanMergerLine.States.DoubleScanFiltered;
                                item.Item2.State = DoubleScanMergerLine.States.DoubleScanFiltered;
                            });
                            goAhead = true;
                            break;
                        case DoubleScanMergerLine.States.DoubleScanFiltered:
                            // Lines depend on their neighbours. A line can be exported only after
                            // the counters of every line depending on it have been decreased, so
                            // export order may differ from input order.
                            item.Item1.DecreaseDependencyCounter();
                            item.Item2.DecreaseDependencyCounter();
                            item.Item1.State = DoubleScanMergerLine.States.DependencyCountersDecreased;
                            item.Item2.State = DoubleScanMergerLine.States.DependencyCountersDecreased;
                            goAhead = true;
                            break;
                        case DoubleScanMergerLine.States.DependencyCountersDecreased:
                            if (item.Item1.NoDependency)
                            {
                                // Only the first-pass line is exported, and it carries the merged
                                // result of both passes.
                                var exportResult = item.Item1.Export(currentType);
                                item.Item1.State = DoubleScanMergerLine.States.Exported;
                                item.Item2.State = DoubleScanMergerLine.States.Exported;
                                yield return exportResult;
                                goAhead = true;
                            }
                            break;
                        case DoubleScanMergerLine.States.Exported:
                            //This will be re-taken when the next double scan is read from the file.
                            takenFromCache.Remove(item.Item1.LineSpatialIndex);
                            item.Item1.Empty();
                            item.Item2.Empty();
                            goAhead = true;
                            break;
                    }
                }
                // Report all exceptions that occurred during execution.
                lock (popLock)
                {
                    if (exceptions.Count > 0)
                    {
                        throw new AggregateException(exceptions);
                    }
                }

                if (!goAhead)
                {
                    // Growing the cache or finishing is decided only when no task is running,
                    // since a task still in progress could move a state forward.
                    if (localPops == 0)
                    {
                        if (!firstPassEnd)
                        {
                            // The cache grows 11 pairs at a time, up to 55 pairs. It grows only
                            // when nothing advanced and no task is running, meaning every slot is
                            // stuck waiting on dependencies.
                            if (cache.Count < 5 * push)
                            {
                                for (int i = 0; i < push; ++i)
                                {
                                    cache.Add(new Tuple<DoubleScanMergerLine, DoubleScanMergerLine>(
                                        new DoubleScanMergerLine(),
                                        new DoubleScanMergerLine()));
                                }
                            }
                            else
                            {
                                throw new System.Exception("DoubleScanMergerFilter: Limit of lines in cache reached.");
                            }
                        }
                        else
                        {
                            done = true;
                        }
                    }
                    else
                    {
                        lock (popLock)
                        {
                            uint oldPops = pops;
                            // Waits until at least one task finishes, which changes pops. Waking
                            // without a change in pops loops back into the wait.
                            while (pops > 0 && oldPops == pops)
                            {
                                Monitor.Wait(popLock);
                            }
                        }
                    }
                }
            }

            // This flushes the pairs still filtered but not exported after input ends, regardless
            // of dependency counters; empty pairs are left alone.
            foreach (var line in cache.Where(p =>
                {
                    return p.Item1.ExactSwitchState(DoubleScanMergerLine.States.DoubleScanFiltered,
                        DoubleScanMergerLine.States.Exporting);
                }))
            {
                line.Item1.State = DoubleScanMergerLine.States.Exporting;
                var exportResult = line.Item1.Export(currentType);
                line.Item1.State = DoubleScanMergerLine.States.Exported;
                line.Item2.State = DoubleScanMergerLine.States.Exported;
                line.Item1.Empty();
                line.Item2.Empty();
                yield return exportResult;
            }
            //-------------------------------------------------------------------------------
        }
        //-------------------------------------------------------------------------------

        // Reads up to the given number of lines and catalogues each one not catalogued before
        // together with its three neighbours on both sides; neighbours that are not available
        // are null.
        // Returns false when the unfiltered lines are exhausted.
        static bool FillLineCatalogue(IEnumerator<IDecompressedLine> unfilteredLinesEnumerator, Dictionary<int, IDecompressedLine[]> lineCatalogue, List<IDecompressedLine> lines, int linesToRead)
        {
            lineCatalogue.Clear();
            // The last six lines of the previous batch stay as neighbours across the batch
            // boundary; the first three of them were catalogued with that batch.
            int first = lines.Count == 0 ? 0 : 3;
            lines.RemoveRange(0, Math.Max(0, lines.Count - 6));
            bool moreLines = true;
            // The short-circuit stops MoveNext from being called once linesToRead is reached.
            // moreLines then stays true, because more lines may still follow.
            while (lines.Count < linesToRead && (moreLines = unfilteredLinesEnumerator.MoveNext()))
            {
                lines.Add(unfilteredLinesEnumerator.Current);
            }
            // While more lines follow, the last three wait for their neighbours in the next batch.
            int end = moreLines ? lines.Count - 3 : lines.Count;
            for (int i = first; i < end; ++i)
            {
                var neighbours = new IDecompressedLine[7];
                for (int j = 0; j < neighbours.Length; ++j)
                {
                    // With j from 0 to 6, the index covers i - 3 through i + 3; for example, i = 0
                    // gives -3 to 3, and the first three of those are null.
                    int index = i + j - 3;
                    neighbours[j] = index >= 0 && index < lines.Count ? lines[index] : null;
                }
                // If a spatial index repeats within a batch, the later line replaces the earlier
                // entry.
                lineCatalogue[lines[i].LineSpatialIndex] = neighbours;
            }
            return moreLines;
        }
    }
}
