/*
 * Sends System.Diagnostics trace output as UDP datagrams to port 15050 on the loopback address
 * and, if one was given, on a second address. All Write, WriteLine and TraceData overloads funnel
 * into the six-argument TraceEvent. That method builds one NUL-separated UTF-8 record per call and
 * sends it to each endpoint that is set. A failed setup leaves the client null, which makes every
 * call return at once, and five consecutive send failures null the client the same way.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace Alrinor
{
    /// <summary>
    /// TraceListener implementation that sends trace messages
    /// over UDP to the local endpoint and an optional extra endpoint.
    /// </summary>
    public class UdpTracer : TraceListener
    {
        /// <summary>
        /// Ids at or above this value are added to the thread id in the record, and smaller ids are
        /// replaced by the thread id alone.
        /// </summary>
        public const int MinIdValue = 256;
        UdpClient               loggingClient;
        IPEndPoint              loggingEndpointMain;
        IPEndPoint              loggingEndpointExtra;
        /// <summary>
        /// Counts failed sends in a row.
        /// </summary>
        int                     errorCount;

        // Constructor
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UdpTracer() : base()
        {
            try
            {
                // The endpoint is loopback only, so a receiver must bind port 15050 on this
                // machine.
                loggingEndpointMain = new IPEndPoint(IPAddress.Loopback, 15050);
                loggingClient = new UdpClient();
            }
            catch (Exception exc)
            {
                Console.WriteLine("Exception in UDP Tracer ctor");
                Console.WriteLine( exc.Message );
                loggingClient = null;
                loggingEndpointMain = null;
            }
        }

        /// <summary>
        /// Creates the tracer with an extra endpoint at the given address,
        /// which receives every message in addition to the local endpoint.
        /// </summary>
        /// <param name="ipEndPoint">IP address of the extra endpoint</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UdpTracer(string ipEndPoint) : this()
        {
            try
            {
                // This runs after this(), so the client and main endpoint already exist. A null or
                // unparsable address leaves the extra endpoint null and is reported as an Error
                // record through this same tracer.
                loggingEndpointExtra = new IPEndPoint(IPAddress.Parse(ipEndPoint), 15050);
            }
            catch
            {
                TraceEvent(null,
                              "", // the source.
                              TraceEventType.Error,
                              0, // the id.
                              "Failed to parse additional endpoint {0}", 
                              new object[] { ipEndPoint ?? "<null>" } );
            }
        }

        // Write Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Write(string message)
        {
            // The five-argument TraceEvent passes null args, so braces in message are sent
            // literally. Each call becomes its own datagram, and Write does no buffering.
            this.TraceEvent(null,
                          "", // the source.
                          TraceEventType.Verbose,
                          0, // the id.
                          message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void WriteLine(string message, string category)
        {
            this.TraceEvent(null,
                          category, // the source.
                          TraceEventType.Verbose,
                          0, // the id.
                          message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void WriteLine(string message)
        {
            this.TraceEvent(null,
                          "", // the source.
                          TraceEventType.Verbose,
                          0, // the id.
                          message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            TraceEvent(eventCache, source, eventType, id, ( null == data ? null : data.ToString() ));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            // A null array sends nothing; otherwise each element becomes a separate datagram with
            // the same source, type and id.
            if (null == data)
            {
                return;
            }
            foreach (object datum in data)
            {
                TraceData(eventCache, source, eventType, id, datum);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            try
            {
                if (null == loggingClient)
                {
                    return ;
                }
                // With non-null args, a malformed format string throws FormatException here, and
                // the catch counts that as a send failure.
                string message = ( null != args ? string.Format(format, args) : format );
                
                // TraceEventCache.DateTime is UTC, so it is converted to local time to match the
                // DateTime.Now fallback.
                var timestamp = ( eventCache != null )
                    ? eventCache.DateTime.ToLocalTime()
                    : DateTime.Now;

                var tid = Thread.CurrentThread.ManagedThreadId;

                // For example, id 300 on thread 7 gives 307, while id 5 on thread 7 gives 7.
                var traceId = id >= MinIdValue ? id + tid : tid;

                // The fields are split by NUL characters: time as HH:mm:ss.fff, trace id, source,
                // the first letter of the event type name (E for Error, V for Verbose) and the
                // message.
                message = string.Format(
                                        "{0}\0{1}\0{2}\0{3}\0{4}", 
                                        timestamp.ToString("HH:mm:ss.fff"),
                                        traceId, 
                                        source, 
                                        eventType.ToString()[0], 
                                        message);

                var messageBytes = Encoding.UTF8.GetBytes(message);

                if (loggingEndpointMain != null)
                    loggingClient.Send(messageBytes, messageBytes.Length, loggingEndpointMain);
                if (loggingEndpointExtra != null)
                    loggingClient.Send(messageBytes, messageBytes.Length, loggingEndpointExtra);

                // A success resets the streak, so only five failures in a row disable the tracer.
                errorCount = 0;
            }
            catch ( Exception exc ) 
            {
                Console.WriteLine( loggingEndpointMain.ToString() );
                errorCount++;
                // An equality test suffices because nulling the client makes later calls return
                // before they can fail again.
                if (errorCount == 5)
                {
                    System.Diagnostics.Trace.WriteLine( exc.Message );
                    loggingClient = null;
                    System.Diagnostics.Trace.WriteLine( "UDP Tracer Disabled" );
                    Console.WriteLine("UDP Tracer Disabled");
                }
            }

        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            TraceEvent(eventCache, source, eventType, id, message, null);
        }

    }
}
