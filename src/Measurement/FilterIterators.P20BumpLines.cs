/*
 * Runs a bump-noise filter over scan lines as a pipeline built on a pool of reusable BumpLine
 * slots, and also defines a bounded parallel transform helper. IterateFilterP20BumpLines reads
 * lines lazily from its source into free slots. It moves each slot through a fixed chain of
 * states, and starts a stage as a background task only once every neighbouring line in that
 * stage's window has reached that stage or gone past it. Finished lines go to the caller one at a
 * time, and their slots are emptied for reuse. Exceptions from any stage are collected and
 * rethrown from the main loop. TransformBuffer runs a conversion on up to bufferSize source items
 * at once and yields each result as it completes.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Linq;
using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning.Measurement
{
    public static partial class FilterIterators
    {
        /// <summary>
        /// Bump-Noise-Filter
        /// </summary>
        public static IEnumerable<IDecompressedLine> IterateFilterP20BumpLines(
            IEnumerable<IDecompressedLine> unfilteredLines,
            int numAz, 
            double angleSpacing,
            ScannerType scannerType)
        {
            // Nothing below runs until the caller enumerates. Execution pauses at each yield
            // return until the caller asks for the next line, while background stages keep
            // running.
            Trace.TraceEvent(TraceEventType.Verbose, 0, "BumpFilter: scanner {0}", MarvinFilter.ScanningScannerTypeToMarvinFilterScanningType(scannerType));
            uint writePtr = 0;
            object locker = new object(); //just to be able to use a Monitor as condition variable
            List<BumpLine> T = new List<BumpLine>(); //we want list access by index 0 .. T.Count-1
            Dictionary<uint, BumpLine> Tx = new Dictionary<uint, BumpLine>(); //a dictionary for fast access by LineSpatialIndex, refers the same objects as T
            // This is the highest line index: getNext clamps windows to it and Import receives it.
            // For example, with numAz 3600 it is 3599.
            uint tplusd = (uint)(numAz - 1);

            List<Exception> exceptions = new List<Exception>();
            // Wraps a stage so that its exception reaches exceptions under locker, whether the
            // exception is caught inside the task or reported by the faulted continuation. The
            // main loop checks that list after every pass.
            Func<Action, Task> createObservedTask = (action) =>
            {
                Task t = Task.Factory.StartNew(() =>
                {
                    try
                    { 
                        action();
                    }                       
                    catch (Exception ex)
                    {
                        lock (locker)
                        {
                            exceptions.Add(ex);
                        }
                    }                                    
                });
                t.ContinueWith(tt =>
                {
                    lock (locker)
                    {
                        exceptions.Add(tt.Exception);
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
                return t;
            };
            // The lines within minLinesAfterBaseLine on both sides of the base line (clamped to 0 and
            // the last line), each in the asked state or past the base line's; null while one lacks.
            Func<uint, uint, Func<BumpLine.States, bool>, BumpLine[]> getNext = (baseLineIndex, minLinesAfterBaseLine, stateFilter) =>
            {
                // The indexer throws KeyNotFoundException if the base line is not in Tx. Every
                // caller passes a slot that has been imported and not yet removed.
                var baseState = Tx[baseLineIndex].State;
                var window = new List<BumpLine>();
                // For example, base 10 with span 50 gives indexes 0..60, and base 3590 with tplusd
                // 3599 gives 3540..3599. The conditional avoids the uint wraparound that base
                // minus span would cause for a base below the span.
                for (var i = baseLineIndex > minLinesAfterBaseLine ? baseLineIndex - minLinesAfterBaseLine : 0; i <= Math.Min(baseLineIndex + minLinesAfterBaseLine, tplusd); i++)
                {
                    BumpLine x;
                    // A neighbour qualifies if it is in the asked state or any later state in the
                    // enum's order, so a line already past a stage does not block its neighbours.
                    // A single index missing from Tx fails the whole window, and the stage is
                    // retried on a later pass.
                    if (!Tx.TryGetValue(i, out x) || !(stateFilter(x.State) || x.State > baseState))
                    {
                        return null;
                    }
                    window.Add(x);
                }
                return window.ToArray();
            };
            List<Task> tasks = new List<Task>();

            // The enumerator is advanced only from the Empty case, at most once per free slot per
            // pass, so reading keeps pace with the slots that export frees.
            var enumerator = unfilteredLines.GetEnumerator();
            bool doneImportingUnfilteredLines = false;
            bool doneExportingFilteredLines = false;
            // Each pass visits every slot once and advances any that can move. A pass that changes
            // nothing either waits for a running stage, grows the pool, or ends the loop.
            while (!doneExportingFilteredLines)
            {                 
                uint readPtr;
                lock (locker)
                {
                    readPtr = writePtr;
                }
                bool madeProgress = false;
                // T grows only after this foreach, never inside it, so the list is not modified
                // while it is enumerated, even while paused at the yield below.
                foreach (var bl in T)
                {
                    switch (bl.State)
                    {
                        case BumpLine.States.Empty:
                            if (!doneImportingUnfilteredLines)
                            {
                                // Once the source is exhausted, the remaining Empty slots stay
                                // empty and no longer count as progress.
                                if (!enumerator.MoveNext())
                                {
                                    doneImportingUnfilteredLines = true;
                                }
                                else
                                {
                                    bl.State = BumpLine.States.ImportingUnfilteredLine;
                                    bl.Import((IP20DecompressedLine)enumerator.Current, tplusd, scannerType);
                                    // Tx.Add throws ArgumentException if two cached lines share a
                                    // LineSpatialIndex.
                                    Tx.Add(bl.LineSpatialIndex, bl);
                                    bl.State = BumpLine.States.UnfilteredLineImported;
                                    madeProgress = true;
                                }
                            }
                            break;
                        case BumpLine.States.UnfilteredLineImported:
                            // The running state is set before the task is queued so that later
                            // passes do not start the same stage again. The task sets the done
                            // state from its own thread when it finishes.
                            bl.State = BumpLine.States.MappingNoise;
                            tasks.Add(createObservedTask(() =>
                            {
                                MarvinFilter.MapNoise(bl, scannerType);
                                bl.State = BumpLine.States.NoiseMappingDone;
                            }));
                            madeProgress = true;
                            break;
                        case BumpLine.States.NoiseMappingDone:
                            // Smoothing reads up to 50 lines on each side, so away from the
                            // clamped ends a line needs 101 lines cached at once. The first pool
                            // growth adds 201 slots.
                            const uint minLinesAfterBaseLine = 50;
                            var n = getNext(bl.LineSpatialIndex, minLinesAfterBaseLine, s => s == BumpLine.States.NoiseMappingDone);
                            if (n != null)
                            {
                                bl.State = BumpLine.States.Smoothing;
                                tasks.Add(createObservedTask(() =>
                                {
                                    MarvinFilter.GaussianFilter(n, bl.LineSpatialIndex, minLinesAfterBaseLine, angleSpacing, scannerType);
                                    bl.State = BumpLine.States.SmoothingDone;
                                }));
                                madeProgress = true;
                            }
                            break;
                        case BumpLine.States.SmoothingDone:
                            // First derivatives use a window of the line itself plus one line on
                            // each side, three lines in all.
                            const uint minLinesAfterBaseLine1st = 1;
                            var n1st = getNext(bl.LineSpatialIndex, minLinesAfterBaseLine1st, s => s == BumpLine.States.SmoothingDone);
                            if (n1st != null)
                            {
                                bl.State = BumpLine.States.CalculatingFirstDerivatives;
                                tasks.Add(createObservedTask(() =>
                                {
                                    MarvinFilter.CalculateFirstDerivatives(n1st, bl.LineSpatialIndex, minLinesAfterBaseLine1st);
                                    bl.State = BumpLine.States.FirstDerivativesCalculated;
                                }));
                                madeProgress = true;
                            }
                            break;
                        case BumpLine.States.FirstDerivativesCalculated:
                            // FA uses the same three-line window as the first derivatives.
                            const uint minLinesAfterBaseLineFA = 1;
                            var nFA = getNext(bl.LineSpatialIndex, minLinesAfterBaseLineFA, s => s == BumpLine.States.FirstDerivativesCalculated);
                            if (nFA != null)
                            {
                                bl.State = BumpLine.States.CalculatingFA;
                                tasks.Add(createObservedTask(() =>
                                {
                                    MarvinFilter.CalculateFA(nFA, bl.LineSpatialIndex, minLinesAfterBaseLineFA);
                                    bl.State = BumpLine.States.FACalculated;
                                }));
                                madeProgress = true;
                            }
                            break;
                        case BumpLine.States.FACalculated:
                            // FA smoothing reads two lines on each side, five lines in all.
                            const uint minLinesAfterBaseLineFAS = 2;
                            var nFAS = getNext(bl.LineSpatialIndex, minLinesAfterBaseLineFAS, s => s == BumpLine.States.FACalculated);
                            if (nFAS != null)
                            {
                                bl.State = BumpLine.States.SmoothingFA;
                                tasks.Add(createObservedTask(() =>
                                {
                                    MarvinFilter.FASmoothing(nFAS, bl.LineSpatialIndex, minLinesAfterBaseLineFAS);
                                    bl.State = BumpLine.States.SmoothingFADone;
                                }));
                                madeProgress = true;
                            }
                            break;
                        case BumpLine.States.SmoothingFADone:
                            // The bump filter again needs only the direct neighbours to have
                            // finished FA smoothing.
                            const uint minLinesAfterBaseLine1stFAS = 1;
                            var n1stFAS = getNext(bl.LineSpatialIndex, minLinesAfterBaseLine1stFAS, s => s == BumpLine.States.SmoothingFADone);
                            if (n1stFAS != null)
                            {
                                bl.State = BumpLine.States.FilteringBumps;
                                tasks.Add(createObservedTask(() =>
                                {
                                    MarvinFilter.BumpFilter(n1stFAS, bl.LineSpatialIndex, minLinesAfterBaseLine1stFAS, scannerType);
                                    bl.State = BumpLine.States.BumpsFiltered;
                                }));
                                madeProgress = true;
                            }
                            break;
                        case BumpLine.States.BumpsFiltered:
                            // Once the whole DependencySpan window is at BumpsFiltered or later,
                            // each line in it that is still exactly BumpsFiltered, this one
                            // included, has its counter decreased once. This line then leaves the
                            // state, so it never decreases counters twice.
                            var tsup2d = getNext(bl.LineSpatialIndex, BumpLine.DependencySpan, s => s == BumpLine.States.BumpsFiltered);
                            if (tsup2d != null)
                            {
                                foreach (var x in tsup2d.Where(x => x.State == BumpLine.States.BumpsFiltered))
                                {
                                    x.DecreaseDependencyCounter();
                                }
                                bl.State = BumpLine.States.DependencyCountersDecreased;
                                madeProgress = true;
                            }
                            break;
                        case BumpLine.States.DependencyCountersDecreased:
                            // A line waits here, still listed in Tx so that neighbours' windows
                            // can find it, until NoDependency reports true.
                            if (bl.NoDependency)
                            {
                                var flBl = bl.Export();
                                bl.State = BumpLine.States.Exported;
                                // madeProgress is not set here. The Exported case on the next pass
                                // counts as progress instead.
                                yield return flBl;
                            }
                            break;
                        case BumpLine.States.Exported:
                            // Removing the line from Tx and calling Empty() return the slot to the
                            // pool. The Empty case can refill it on a later pass, because this
                            // foreach has already passed it.
                            Tx.Remove(bl.LineSpatialIndex);
                            bl.Empty();
                            madeProgress = true;
                            break;
                        // In these states a background task owns the line, so the loop leaves it
                        // alone until the task sets the done state.
                        case BumpLine.States.ImportingUnfilteredLine:
                        case BumpLine.States.MappingNoise:
                        case BumpLine.States.Smoothing:
                        case BumpLine.States.CalculatingFirstDerivatives:
                        case BumpLine.States.CalculatingFA:
                        case BumpLine.States.SmoothingFA:
                        case BumpLine.States.FilteringBumps:
                            break;
                    }
                }

                lock (locker)
                {
                    // A failure in any stage ends the iteration after the current pass. Every
                    // exception collected so far goes into one AggregateException, and tasks still
                    // running are not awaited.
                    if (exceptions.Count > 0)
                    {
                        throw new AggregateException(exceptions);
                    }
                }

                // Without progress, the running stages are awaited before the cache grows or ends.
                tasks.RemoveAll(t => t.IsCompleted);
                if (!madeProgress && tasks.Count > 0)
                {
                    // Only a finishing stage can change a state while nothing else moves, so the
                    // loop blocks until any task completes and then starts a new pass.
                    Task.WaitAny(tasks.ToArray());
                    continue;
                }
                if (!madeProgress)
                {
                    lock (locker)
                    {
                        if (readPtr == 0)
                        {
                            if (!doneImportingUnfilteredLines)
                            {
                                // Each time a pass makes no progress while no task runs and import
                                // continues, 201 slots are added as long as T holds fewer than
                                // 1005. Starting from 0 this gives 201, 402, 603, 804 and 1005
                                // slots, and the next attempt throws. The very first pass takes
                                // this path because T starts empty.
                                if (T.Count < 201 + 4 * 201)
                                {
                                    //now for the first time, fill the cache
                                    for (int i = 0; i < 201; i++)
                                    {
                                        T.Add(new BumpLine());
                                    }
                                }
                                else
                                {
                                    throw new Exception("BumpFilter: Limit of lines in cache reached.");
                                }
                            }
                            else
                            {
                                //ensure the rest exits the bumpline loop and gets only exported
                                doneExportingFilteredLines = true;
                                // This is reached once the source is exhausted and no line can
                                // move. The break leaves the while loop, not just the lock, and
                                // goes to the final export.
                                break;
                            }
                        }
                        else 
                        {
                            var lastReadPtr = writePtr;
                            while (writePtr > 0 ? lastReadPtr == writePtr : false)
                            {
                                System.Threading.Monitor.Wait(locker);
                            }
                        }
                    }
                }
            }
            //ensure all unfinished lines are exported, some line can not dependent from any following line, because of missing following lines
            foreach (var bl in T.Where(b => b.State == BumpLine.States.NoiseMappingDone
                || b.State == BumpLine.States.Smoothing
                || b.State == BumpLine.States.SmoothingDone
                || b.State == BumpLine.States.CalculatingFirstDerivatives
                || b.State == BumpLine.States.FirstDerivativesCalculated
                || b.State == BumpLine.States.CalculatingFA
                || b.State == BumpLine.States.FACalculated
                || b.State == BumpLine.States.SmoothingFA
                || b.State == BumpLine.States.SmoothingFADone
                || b.State == BumpLine.States.FilteringBumps
                || b.State == BumpLine.States.BumpsFiltered
                || b.State == BumpLine.States.DependencyCountersDecreased)
                )
            {
                // These lines are exported in whatever stage they reached. This covers lines whose
                // windows never fill, for example when the source ended before line tplusd
                // arrived. Lines that never finished noise mapping are not in this set.
                bl.State = BumpLine.States.Exporting;
                var flBl = bl.Export();
                bl.State = BumpLine.States.Exported;
                bl.Empty();
                yield return flBl;
            }
        }
        #region Buffered Parallel Processing
        /// <summary>
        /// Applies conversion to each source item on its own task, keeping at most bufferSize items
        /// either converting or queued in resultBuffer. Results are yielded in completion order,
        /// which can differ from source order.
        /// </summary>
        static IEnumerable<Result> TransformBuffer<Source, Result>(IEnumerable<Source> source, uint bufferSize, Func<Source, Result> conversion)
        {
            // Locking resultBuffer guards both partitionCount, the number of conversions running,
            // and the queue. resultBuffer is also the Monitor that each finishing task pulses.
            var partitionCount = 0;
            var partitionLocker = new object();
            var someException = default(Exception);
            Queue<Result> resultBuffer = new Queue<Result>((int)bufferSize);
            
            var enumerator = source.GetEnumerator();
            while (true)
            {
                Result tmp;
                lock (resultBuffer)
                {
                    if (someException != null)
                    {
                        throw new AggregateException(someException.Message, someException);
                    }
                    //if buffer and running conversions leave room, start the next conversion
                    if (resultBuffer.Count + partitionCount < bufferSize)
                    {
                        if (!enumerator.MoveNext())
                        {//All sources taken
                            break;
                        }
                        // The item is copied to a local so that each task's closure converts its
                        // own item, not whatever the enumerator holds after later MoveNext calls.
                        var current = enumerator.Current;
                        partitionCount++;
                        var t = new Task(() =>
                        {
                            try
                            {
                                var r = conversion(current);
                                lock (resultBuffer)
                                {
                                    resultBuffer.Enqueue(r);
                                    Monitor.Pulse(resultBuffer);
                                    partitionCount--;
                                }
                            }
                            catch (Exception ex)
                            {
                                lock (partitionLocker)
                                {
                                    if (someException == null)
                                    {
                                        // Only the first conversion failure is kept.
                                        someException = ex;
                                    }
                                }
                                lock (resultBuffer)
                                {
                                    // The pulse wakes a waiting consumer, which sees someException
                                    // and throws instead of waiting for a result that will never
                                    // be queued.
                                    Monitor.Pulse(resultBuffer);
                                    partitionCount--;
                                }
                            }
                        });
                        // This runs only if the task itself faults, and it then replaces
                        // someException with the task's AggregateException.
                        t.ContinueWith((lt) =>
                        {
                            lock (resultBuffer)
                            {
                                someException = lt.Exception;
                            }
                        }, TaskContinuationOptions.OnlyOnFaulted);
                        t.Start();
                        // continue starts more conversions before anything is yielded, so the
                        // buffer fills up to bufferSize running tasks.
                        continue;
                    }
                    //if buffer is empty, wait
                    while (resultBuffer.Count == 0)
                    {
                        // Every finishing task pulses, so this wakes once per completed or failed
                        // conversion and rechecks both the queue and the failure.
                        System.Threading.Monitor.Wait(resultBuffer);
                        if (someException != null)
                        {
                            throw new AggregateException(someException.Message, someException);
                        }
                    }

                    tmp = resultBuffer.Dequeue();
                }
                // The result is yielded after the lock is released, so tasks can keep enqueueing
                // while the caller handles it.
                yield return tmp;
            }
            //have to wait till all running conversions have emptied the buffer
            while (true)
            {
                Result tmp;
                lock (resultBuffer)
                {
                    if (someException != null)
                    {
                        throw new AggregateException(someException.Message, someException);
                    }
                    // After the source is exhausted, results are drained until the queue is empty
                    // and no conversion is running. A pending conversion keeps this loop waiting
                    // for its pulse.
                    if (resultBuffer.Count == 0 && partitionCount == 0)
                    {
                        yield break;
                    }
                    while (resultBuffer.Count == 0)
                    {
                        System.Threading.Monitor.Wait(resultBuffer);
                        if (someException != null)
                        {
                            throw new AggregateException(someException.Message, someException);
                        }
                    }

                    tmp = resultBuffer.Dequeue();
                }
                // The result is again yielded outside the lock, as in the first loop.
                yield return tmp;
            }
        }
        #endregion Buffered Parallel Processing
    }
}
