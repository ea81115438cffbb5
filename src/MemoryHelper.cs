/*
 * Static diagnostics for garbage collection and memory use, each writing its result to the shared
 * trace source named "SYSTEM".
 */
using System;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning
{
  public class MemoryHelper
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsConcurrentGarbageCollection()
    {
      // Only Batch latency mode counts as non-concurrent; any other mode reports true.
      bool results = !(GCSettings.LatencyMode == GCLatencyMode.Batch);
      _tracer.TraceEvent(TraceEventType.Information, 0, "IsConcurrentGarbageCollection: {0}", results);
      return results;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void CheckMemory(bool fix = false, int id = 0)
    {
      DebugHelper.PrintMemInfo(false);
      string processname = Process.GetCurrentProcess().ProcessName;
      // Passing false reads the current estimate without forcing a collection; the optional
      // cleanup runs afterwards, only when fix is set.
      long total = GC.GetTotalMemory(false);
      _tracer.TraceEvent(TraceEventType.Information, id, "CheckMemory: process {0}, allocated {1}K", processname,
                         total / 1024);
      if (fix)
        DebugHelper.GcAll(100);
    }

    public static TraceSource _tracer = new TraceSource("SYSTEM");
  }
}
