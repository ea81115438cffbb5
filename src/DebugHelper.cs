/*
 * Static diagnostic helpers: a debug-only break, free-memory readings from a WMI query on
 * Win32_OperatingSystem, a forced garbage collection with a traced outcome, and a memory report.
 * GetFreeMem feeds both TryGetVirtMemoryInKb and GetMemUsageInfo. PrintMemInfo writes that report
 * to the "SYSTEM" trace source only when forced or when RepeatAction's shared five-second deadline
 * has passed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Text;

namespace Alrinor.Scanning
{
    public static class DebugHelper
    {
        #region debug

        private static readonly TraceSource TraceSource = new TraceSource("SYSTEM");

        /// <summary>
        /// Calls are removed from builds without DEBUG defined, and the break happens only while a
        /// debugger is attached.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        [System.Diagnostics.DebuggerStepThrough]
        public static void StopOnDebug()
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }
        #endregion

        #region SystemMem

        /// <summary>
        /// Reads FreeVirtualMemory, which WMI reports in kilobytes, from the first query row; no
        /// row, a failed query or a value that isn't ulong gives false with 0.
        /// </summary>
        public static bool TryGetVirtMemoryInKb(out ulong virtMem)
        {
            var res = GetFreeMem();
            object val;
            if (res.TryGetValue("FreeVirtualMemory", out val) && val is ulong)
            {
                virtMem = (ulong)val;
                return true;
            }
            virtMem = 0;
            return false;
        }

        /// <summary>
        /// Only free virtual memory goes into the report, although the query also fetches free
        /// physical memory.
        /// </summary>
        private static readonly string[] SysMemNames = { "FreeVirtualMemory" };
        /// <summary>
        /// Built once and reused for every query.
        /// </summary>
        private static readonly ManagementObjectSearcher SysMemSearcher = new ManagementObjectSearcher("SELECT FreePhysicalMemory, FreeVirtualMemory FROM Win32_OperatingSystem");

        /// <summary>
        /// Returns only the first row's properties keyed by name. No rows or a
        /// NotImplementedException give an empty dictionary; other exceptions reach the caller.
        /// </summary>
        private static Dictionary<string, object> GetFreeMem()
        {
            try
            {
                foreach (var queryObj in SysMemSearcher.Get())
                {
                    return queryObj.Properties.OfType<PropertyData>().ToDictionary(a => a.Name, a => a.Value);
                }
            }
            catch (NotImplementedException)
            {
                // A platform without WMI (Mono) cannot run the query: that counts as no row.
            }
            return new Dictionary<string, object>();
        }
        #endregion
        #region GC

        /// <summary>
        /// Logs success only when WaitForFullGCComplete returns Succeeded within waitMili
        /// milliseconds; any other status is logged as a failure.
        /// </summary>
        public static void GcAll(int waitMili = 100)
        {
            GC.Collect();
            GCNotificationStatus status;
            try
            {
                status = GC.WaitForFullGCComplete(waitMili);
            }
            catch (NotImplementedException)
            {
                // Mono has no full GC notification: reported like a missing registration.
                status = GCNotificationStatus.NotApplicable;
            }
            if (status != GCNotificationStatus.Succeeded)
            {
                TraceSource.TraceInformation("Can't Collect Memory: " + status);
            }
            else
            {
                TraceSource.TraceInformation("Collected Memory");
            }
        }

        #endregion

        #region MemPrinter

        /// <summary>
        /// Starts at DateTime.MinValue, so the first RepeatAction call returns true.
        /// </summary>
        static DateTime _memUsageOk;

        /// <summary>
        /// Returns true and pushes the deadline five seconds past now once it has expired: calls at
        /// 0 s, 3 s and 6 s return true, false, true.
        /// </summary>
        public static bool RepeatAction()
        {
            var now = DateTime.Now;
            if (_memUsageOk < now)
            {
                _memUsageOk = now + TimeSpan.FromSeconds(5) ;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds "system part; heap and process part". An exception in the first block drops the
        /// heap and process part, and an exception while joining returns "".
        /// </summary>
        public static string GetMemUsageInfo()
        {
            var sb = new StringBuilder();
            try
            {
                // GetTotalMemory(false) doesn't force a collection; its byte count is truncated to
                // whole megabytes.
                sb.Append("GetTotalMemory - " + CircaMeg((ulong)(GC.GetTotalMemory(false) / 1024 / 1024)));
                var all = new[] { "ServiceH" };
                var processes = Process.GetProcesses();
                foreach (var name in all)
                {
                    // Takes the first process whose name starts with the prefix, so similarly
                    // named processes can match.
                    var process = processes.FirstOrDefault(r => r.ProcessName.StartsWith(name));
                    if (process != null)
                    {
                        // "c" is the current working set and "m" the peak, both in whole
                        // megabytes.
                        sb.Append(" ;" + process.ProcessName + " - c: " + CircaMeg((uint)(process.WorkingSet64 / 1024 / 1024)) + " / m: " + CircaMeg((uint)(process.PeakWorkingSet64 / 1024 / 1024)));
                    }
                    else
                    {
                        sb.Append(" ;[" + name + " notFound]");
                    }
                }
            }
            catch 
            {
                sb = null;
            }
            string result;
            try
            {                
                var sysmem = GetValuePairs(GetFreeMem(), SysMemNames);
                var other = sb != null ? sb.ToString() : "";
                result = sysmem + "; " + other;
            }
            catch
            {
                result = "";
            }
            return result;
        }

        public static void PrintMemInfo(bool force = false)
        {
            try
            {
                if (TraceSource != null)
                {
                    if (RepeatAction() || force)
                    {
                        TraceSource.TraceInformation(GetMemUsageInfo());
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Joins the pairs with "; " in the order of the names given.
        /// </summary>
        private static string GetValuePairs(Dictionary<string, object> dict, params string[] vals)
        {
            var builder = new StringBuilder();
            foreach (var val in vals)
            {
                var pair = GetValuePair(dict, val);
                if(!string.IsNullOrWhiteSpace(val))
                    builder.Append((builder.Length > 0 ? "; " : "") + pair);
            }
            return builder.ToString();
        }

        /// <summary>
        /// A ulong value is treated as kilobytes, e.g. 2097152 becomes "2,048 MB". A missing or
        /// null entry gives "".
        /// </summary>
        private static string GetValuePair(Dictionary<string, object> dict, string val)
        {
            object sysMem;
            if (dict.TryGetValue(val, out sysMem) && sysMem != null)
            {
                if (sysMem is ulong)
                {
                    return val + " - " + CircaMeg((ulong)sysMem / 1024);
                }
                return val + " - " + sysMem;
            }
            return "";
        }
         
        /// <summary>
        /// The "#,#" pattern with invariant culture groups thousands with commas; zero formats as
        /// empty, giving " MB".
        /// </summary>
        private static string CircaMeg(ulong a)
        {
            return a.ToString("#,#", System.Globalization.CultureInfo.InvariantCulture) + " MB";
        }

        #endregion
    }
}
