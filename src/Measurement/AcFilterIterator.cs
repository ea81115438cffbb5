/*
 * Wraps a native line filter behind a lazy sequence: the caller's scan lines go in, and the same
 * line objects come out with filtered range, intensity and flags. Initialize creates a filter
 * handle, hooks this object's callbacks and initializes the filter on the first selected OpenCL
 * device that accepts it; Run must follow with that handle. During Run, one task feeds input lines
 * into a blocking queue and another runs the filter. The filter's read callback moves lines from
 * that queue into a dictionary keyed by line number, and its write callback moves them, updated,
 * into a result queue that Run yields.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Alrinor.Scanning.Data;

namespace Alrinor.Scanning.Measurement
{
    public partial class AcFilterIterator
    {
        /// <summary>
        /// Only stores the device selector and the id; no filter resources exist until Initialize
        /// is called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AcFilterIterator(ISelectOpenClDevice selectOpenClDevice, int id)
        {
            _selectOpenClDevice = selectOpenClDevice;
            Id = id;
        }
        /// <summary>
        /// Passed as the event id of every trace event, so messages from parallel instances can be
        /// told apart.
        /// </summary>
        private readonly int Id; // id used for loggin purposes
        /// <summary>
        /// Holds the delegates returned on registration, so they stay referenced by this object for
        /// as long as it lives.
        /// </summary>
        private Tuple<AcFilters.HasNextCallback, AcFilters.ReadNextCallback> _inputCallbacks;
        private AcFilters.WriteNextCallback _outputCallbacks;   
        /// <summary>
        /// Set from the converted parameters in Initialize. It is both the bound ReadValidation
        /// checks against and the number of results after which Run stops yielding.
        /// </summary>
        private uint _lineCount;
        private AcFilters.ScannerType _scannerType;
        /// <summary>
        /// Lines read by the filter but not yet written back, keyed by the filter's line number.
        /// ReadNextLine adds entries and WriteNextLine removes them.
        /// </summary>
        private Dictionary<uint, IP20DecompressedLine> _currentLineDictionary = new Dictionary<uint, IP20DecompressedLine>();
        /// <summary>
        /// Filled by the write callback on the filter's thread and drained by Run's polling loop,
        /// hence a concurrent queue.
        /// </summary>
        private ConcurrentQueue<IP20DecompressedLine> _resultQueue = new ConcurrentQueue<IP20DecompressedLine>();
        // pre allocated pool of IP20DecompressedLine
        private readonly BlockingCollection<IP20DecompressedLine> _unusedLineQueue = new BlockingCollection<IP20DecompressedLine>();
        /// <summary>
        /// Narrows the list of detected devices and sets the order in which TryInitialize tries
        /// them.
        /// </summary>
        private readonly ISelectOpenClDevice _selectOpenClDevice;
        private static readonly TraceSource TraceSource = new TraceSource("SCANSTORE");
        private AcFilters.LogCallback _logCallback;
        /// <summary>
        /// Created anew by each Initialize; cancelling it unblocks the Take in ReadNextLine when
        /// the import task faults.
        /// </summary>
        private CancellationTokenSource _tokenSource;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Initialize(out ulong handle, FilterParameters filterParameters)
        {
            // Must exist before Run, because the read callback and the import fault handler both
            // use its token.
            _tokenSource = new CancellationTokenSource();
            _scannerType = filterParameters.AcFilterScannerType;
            // A zero handle means the filter could not be created; the out value is returned to
            // the caller either way.
            handle = AcFilters.New();
            if (handle == 0)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, Id, "AcFilters Initialization failed: Invalid handle.");
                return false;
            }
            _logCallback =  AcFilters.SetLogCallback(handle, MyLogCallback);
            // get number of hardware devices
            uint deviceCount = AcFilters.DeviceCount(handle);
            if (deviceCount == 0)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, Id, "AcFilters Initialization failed: No device found.");
                return false;
            }
            AcFilters.Parameters acFilterParameters = filterParameters.ConvertToAcFilters();
            _lineCount = acFilterParameters.LineCount;
            // The filter reads through these two callbacks: ReadValidation decides whether a line
            // number exists, and ReadNextLine fills it.
            _inputCallbacks = AcFilters.RegisterInputCallbacks(handle, ReadValidation, ReadNextLine);
            ThrowOnAcFilterError(handle);
            _outputCallbacks = AcFilters.RegisterOutputCallbacks(handle, WriteNextLine);
            ThrowOnAcFilterError(handle);
            // The result is true only if one of the selected devices initialized without a filter
            // error.
            return InitializeAcFilters(handle, deviceCount, acFilterParameters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IDecompressedLine> Run(IEnumerable<IDecompressedLine> unfilteredLines, ulong handle)
        {
            var importLinesTasks = new List<Task>();
            var readCount = 0;
            try
            {
                TraceSource.TraceEvent(TraceEventType.Information, Id, "AcFilter Scanner Family " + _scannerType);
                if (_unusedLineQueue == null)
                {
                    throw new Exception("AcFilter not initialized");
                }

                var taskFaulted = false;
                var importLinesTask = Task.Factory.StartNew(() =>
                {
                    foreach (var line in unfilteredLines)
                    {
                        // Every input line must implement IP20DecompressedLine; any other type
                        // throws here and faults the import task.
                        var p20DecompressedLine = (IP20DecompressedLine)line;
                        _unusedLineQueue.Add(p20DecompressedLine);
                    }
                    // Once the queue is empty after this, Take in ReadNextLine throws instead of
                    // waiting for more lines.
                    _unusedLineQueue.CompleteAdding();
                    TraceSource.TraceEvent(TraceEventType.Information, Id, "AcFilter import lines finished");
                }, TaskCreationOptions.LongRunning);

                // Runs only on a fault. It sets the flag the polling loop checks and cancels the
                // token, so a filter thread blocked in Take is released.
                importLinesTask.ContinueWith(task =>
                {
                    taskFaulted = true;
                    if (task.Exception != null)
                    {
                        _tokenSource.Cancel();
                        TraceSource.TraceEvent(TraceEventType.Error, Id, "Import lines failed\n" + task.Exception);
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
                importLinesTasks.Add(importLinesTask);

                var runTask = Task.Factory.StartNew(() =>
                {
                    // Blocks this task while the filter calls back into ReadValidation,
                    // ReadNextLine and WriteNextLine.
                    AcFilters.Run(handle);
                    // A filter error faults the run task, and that exception is rethrown later
                    // through Task.WaitAll.
                    ThrowOnException(handle);
                    TraceSource.TraceEvent(TraceEventType.Information, Id, "AcFilter finished (1)");

                    var statsString = AcFilters.Statistics(handle);
                    TraceSource.TraceEvent(TraceEventType.Information, Id, "AcFilter Statistics\n" + statsString);
                    AcFilters.Release(handle);
                }, TaskCreationOptions.LongRunning);

                runTask.ContinueWith(task =>
                {
                    taskFaulted = true;
                    if (task.Exception != null)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, Id, "Filter lines failed\n" + task.Exception);
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);
                importLinesTasks.Add(runTask);

                // Busy-polls the result queue until _lineCount lines have been yielded, the filter
                // has finished and its results are drained, or a task faults. With _lineCount
                // 1000, the loop ends right after the 1000th yield.
                while ((readCount < _lineCount))
                {
                    // Read before draining: if the filter had already finished, every
                    // WriteNextLine has already enqueued its line, so the drain below empties the
                    // queue before the loop breaks.
                    var runFinished = runTask.Status == TaskStatus.RanToCompletion;
                    IP20DecompressedLine filteredLine;
                    while (_resultQueue.TryDequeue(out filteredLine))
                    {
                        readCount++;
                        yield return filteredLine;
                    }
                    if (runFinished)
                    {
                        break; // filter finished and all its results have been yielded
                    }
                    if(taskFaulted)
                    {
                        // Stops the filter after either task faults, so the run task can end and
                        // the WaitAll in the finally block returns.
                        AcFilters.Cancel(handle); // no more callbacks, this should unlock the blocking operation takte in ReadNextLine and WriteNextLine           
                        break; // exit the while loop
                    }
                }
                if (readCount == 0)
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, Id, "Scan contains no valid point");
                }
            }
            finally
            {
                TraceSource.TraceEvent(TraceEventType.Information, Id, "AcFilter finished (2)");
                AggregateException aggregateException = null;
                try
                {
                    // Rethrows the faults of both tasks as one AggregateException, including a
                    // fault from the cancelled run.
                    Task.WaitAll(importLinesTasks.ToArray());
                }
                catch (AggregateException e)
                {
                    TraceSource.TraceEvent(TraceEventType.Warning, Id, "AcFilter aborted");
                    aggregateException = e;
                }
                if (_unusedLineQueue != null)
                {
                    _unusedLineQueue.Dispose();
                }
                // Drops the queues, cache and callbacks, so the iterator holds no lines after it
                // finishes.
                _resultQueue = null;
                _currentLineDictionary = null;
                _inputCallbacks = null;
                _outputCallbacks = null;
                if (aggregateException != null)
                {
                    // A license or authentication failure is rethrown on its own, matched by its
                    // exact message text; all other faults leave as one flattened aggregate.
                    var firstInnerNonTaskCancelledException =
                        aggregateException.InnerExceptions.FirstOrDefault(e => e.Message == "Authentication Failed" || e.Message == "No API license");
                    if (firstInnerNonTaskCancelledException != null)
                    {
                        throw firstInnerNonTaskCancelledException;
                    }
                    throw aggregateException.Flatten();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private TraceEventType ToTraceType(AcFilters.LogType logType)
        {
            // Any log type not listed below is reported as Critical.
            var traceEventType = TraceEventType.Critical;
            switch (logType)
            {
                case AcFilters.LogType.Information:
                    traceEventType = TraceEventType.Information;
                    break;
                case AcFilters.LogType.Error:
                    traceEventType = TraceEventType.Error;
                    break;
                case AcFilters.LogType.Warning:
                    traceEventType = TraceEventType.Warning;
                    break;
                case AcFilters.LogType.Verbose:
                    traceEventType = TraceEventType.Verbose;
                    break;
            }
            return traceEventType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool InitializeAcFilters(ulong handle, uint deviceCount, AcFilters.Parameters acFilterParameters)
        {
            List<OpenClDevice> openClDevices = new List<OpenClDevice>();
            // Device ids run from 0 to deviceCount - 1, in the filter's own order; each device's
            // details are logged before selection.
            for (uint deviceId = 0; deviceId < deviceCount; deviceId++)
            {
                var openClDevice = new OpenClDevice
                {
                    Index = deviceId,
                    Name = AcFilters.DeviceName(handle, deviceId),
                    Platform = AcFilters.DevicePlatformName(handle, deviceId),
                    Type = AcFilters.AcceleratorDeviceType(handle, deviceId)
                };
                var openClVersion = AcFilters.DeviceOpenClVersion(handle, deviceId);
                TraceSource.TraceEvent(TraceEventType.Information, Id, "Device {0}: {1} => platform: {2}, type: {3}, openCl Version: {4}",
                    openClDevice.Index, openClDevice.Name, openClDevice.Platform, openClDevice.Type, openClVersion);
                openClDevices.Add(openClDevice);
            }
            // The selector's result fixes both which devices are tried and in what order.
            openClDevices = _selectOpenClDevice.GetSelectedDeviceList(openClDevices).ToList();
            return TryInitialize(handle, acFilterParameters, openClDevices);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryInitialize(ulong handle, AcFilters.Parameters acFilterParameters, IEnumerable<OpenClDevice> openClDevices)
        {
            // Stops at the first device whose initialization leaves no filter error. An empty
            // list, or one where every device fails, returns false.
            foreach (OpenClDevice openClDevice in openClDevices)
            {
                TraceSource.TraceEvent(TraceEventType.Information, Id, "AcFilters: Trying initialization on device {0}: {1}", openClDevice.Index, openClDevice.Name); 
                AcFilters.InitializeUsingDevice(handle, openClDevice.Index, acFilterParameters);
                if (ThrowOnAcFilterError(handle))
                {
                    return true;
                }
            }
            return false; // no device found - fail
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteNextLine(uint lineNumber, AcFilters.ScanLine filteredLine)
        {
            IP20DecompressedLine p20DecompressedLine;
            // A line number the filter never read, or one already written, is logged and dropped;
            // no result is queued for it.
            if (!_currentLineDictionary.TryGetValue(lineNumber, out p20DecompressedLine))
            {
                TraceSource.TraceEvent(TraceEventType.Warning, Id, "Line {0} not found in cache", lineNumber);
                return;
            }

            UpdateLine(filteredLine, p20DecompressedLine);
            // Removing the entry after updating keeps the dictionary to lines still in flight
            // inside the filter.
            _currentLineDictionary.Remove(lineNumber);

            // all done and release current Line
            _resultQueue.Enqueue(p20DecompressedLine);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadNextLine(uint lineNumber, AcFilters.ScanLine currentLine)
        {
            // get next line (pre-allocated pool)
            IP20DecompressedLine acLine = _unusedLineQueue.Take(_tokenSource.Token);
            
            // convert ScanLine tyze to AcFilters.ScanLine type (and to aply necessary correxctions or mapping)
            ConvertTo(acLine, currentLine);
            
            // store p20DecompressedLine in local cache to be inserted into data base after filtering
            _currentLineDictionary.Add(lineNumber, acLine);           
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private unsafe void ConvertTo(IP20DecompressedLine acLine, AcFilters.ScanLine currentLine)
        {
            // Copies each point of the input line into the filter's buffers; for scanner types
            // other than these two, nothing is copied.
            switch (_scannerType)
            {
                    // pure translation and no mapping necessary
                    case AcFilters.ScannerType.P20:
                    // Only the first NumElevations entries are filled, so the filter's buffers
                    // must hold at least that many points.
                    for (var i = 0; i < acLine.NumElevations; i++)
                    {
                        currentLine.Azimuth[i] = acLine.Az[i];
                        currentLine.Elevation[i] = acLine.El[i];
                        currentLine.Intensity[i] = acLine.Intensity[i];
                        currentLine.Range[i] = acLine.Range[i];
                        // Every P20 point is flagged ambiguous (true converts to 1), because this
                        // branch has no per-point ambiguity input. Evil, MixedPixel and Outlier
                        // start at zero for the filter to set.
                        currentLine.Meta[i].Ambiguity = Convert.ToByte(true);
                        currentLine.Meta[i].Evil = 0;
                        currentLine.Meta[i].MixedPixel = 0;
                        currentLine.Meta[i].Outlier = 0;
                        currentLine.Meta[i].Saturated = Convert.ToByte(acLine.ADCOverflow[i]);
                        currentLine.Meta[i].Snr = Convert.ToByte(acLine.SNRDomain[i]);
                        currentLine.Meta[i].Wfd = Convert.ToByte(acLine.ArtifactSNR[i]);
                    }
                    break;

                // p25 mapping:
                case AcFilters.ScannerType.P25:
                    for (var i = 0; i < acLine.NumElevations; i++)
                    {
                        currentLine.Azimuth[i] = acLine.Az[i];
                        currentLine.Elevation[i] = acLine.El[i];
                        currentLine.Intensity[i] = acLine.Intensity[i];
                        currentLine.Range[i] = acLine.Range[i];
                        // Unlike P20, ambiguity comes from the line itself, and Wfd takes the
                        // distance or mixed-pixel artifact flag instead of the SNR artifact.
                        currentLine.Meta[i].Ambiguity = Convert.ToByte(acLine.Ambiguity[i]);
                        currentLine.Meta[i].Evil = 0;
                        currentLine.Meta[i].MixedPixel = 0;
                        currentLine.Meta[i].Outlier = 0;
                        currentLine.Meta[i].Saturated = Convert.ToByte(acLine.ADCOverflow[i]);
                        currentLine.Meta[i].Snr = Convert.ToByte(acLine.SNRDomain[i]);
                        currentLine.Meta[i].Wfd = Convert.ToByte(acLine.ArtifactDistanceOrMixedPixel[i]);
                    }
                    break;
            }
        }

        /// <summary>
        /// The reverse of ConvertTo: copies the filtered range and intensity back onto the line and
        /// maps the filter's flags as the software filters export them (mixed pixel or outlier into
        /// MixedPixelFilterResult, the ambiguity filter's Evil into Ambiguity).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private unsafe void UpdateLine(AcFilters.ScanLine filteredLine, IP20DecompressedLine acLine)
        {
            switch (_scannerType)
            {
                case AcFilters.ScannerType.P20:
                case AcFilters.ScannerType.P25:
                    for (var i = 0; i < acLine.NumElevations; i++)
                    {
                        acLine.Range[i] = filteredLine.Range[i];
                        acLine.Intensity[i] = filteredLine.Intensity[i];
                        // Either nonzero flag marks the point. For example, MixedPixel 0 with
                        // Outlier 2 gives true, and only both at 0 gives false.
                        acLine.MixedPixelFilterResult[i] = filteredLine.Meta[i].MixedPixel != 0 || filteredLine.Meta[i].Outlier != 0;
                        acLine.Ambiguity[i] = filteredLine.Meta[i].Evil != 0;
                    }
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ThrowOnException(ulong handle)
        {
            // Unlike ThrowOnAcFilterError, this throws the filter's message as an exception.
            if (AcFilters.ErrorOccured(handle))
            {
                var errorMessage = AcFilters.ErrorMessage(handle);
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Despite its name, this only logs a filter error as a warning. It returns false when an
        /// error is pending and true when there is none, which is how TryInitialize detects
        /// success.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ThrowOnAcFilterError(ulong handle)
        {
            if (AcFilters.ErrorOccured(handle))
            {
                var errorMessage = AcFilters.ErrorMessage(handle);
                TraceSource.TraceEvent(TraceEventType.Warning, Id, "AcFilters Initialization failed: {0}", errorMessage);
                return false;
            }
            return true;
        }

        #region AcFilter Callback Implementation

        //--------------------------------------------Logging
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MyLogCallback(AcFilters.LogType logType, string msg)
        {
            // The filter's log levels are mapped to trace levels, with the message quoted.
            TraceSource.TraceEvent(ToTraceType(logType), Id, "AcFilter: '" + msg +"'");            
        }

        //--------------------------------------------input callbacks
        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte ReadValidation(uint line)
        { 
            if (line >= _lineCount)
            {
                return 0; // no next line to read, filtering loop will be closed now
            }
            return 1; // next line is available
        }
        #endregion
    }
}
