/*
 * Hosts one given IEventService instance as a WCF service on localhost, exposing it over both a
 * net.tcp and a named-pipe endpoint whose bindings and addresses come from EventServiceFactory.
 * The constructor opens the host, so the service listens as soon as the object exists. Dispose
 * closes it.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// This is the entry class for the WCF service. The client has to create
    /// an instance of this class.
    /// </summary>
    public class EventServiceHost : IDisposable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EventServiceHost(IEventService eventService)
        {
            this.serviceHost = new ServiceHost(eventService);
            // Handlers are attached before Open so that events raised during or after opening are
            // seen.
            this.serviceHost.Faulted += EventServiceHost.HostFaulted;
            
            Binding netTcpBinding = EventServiceFactory.GetNetTcpBinding();
            string netTcpServiceUriString = EventServiceFactory.GetServiceUrl("localhost", netTcpBinding);
            this.serviceHost.AddServiceEndpoint((typeof(IEventService)), netTcpBinding, netTcpServiceUriString);
            // Each endpoint adds its own Opened handler, which captures that endpoint's address,
            // so one line is traced per endpoint after Open succeeds.
            this.serviceHost.Opened += delegate
            {
                EventServiceHost.traceSource.TraceInformation("EventService WCF Service is listening at {0}", netTcpServiceUriString);
            };

            Binding namedPipeBinding = EventServiceFactory.GetNamedPipeBinding();
            string namedPipeServiceUriString = EventServiceFactory.GetServiceUrl("localhost", namedPipeBinding); 
            this.serviceHost.AddServiceEndpoint((typeof(IEventService)), namedPipeBinding, namedPipeServiceUriString);
            this.serviceHost.Opened += delegate
            {
                EventServiceHost.traceSource.TraceInformation("EventService WCF Service is listening at {0}", namedPipeServiceUriString);
            };

            // If Open throws, the constructor fails and no object is returned for the caller to
            // dispose.
            this.serviceHost.Open();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            if(this.serviceHost != null)
            {
                this.serviceHost.Close();
                // Clearing the field makes later Dispose calls skip Close.
                this.serviceHost = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void HostFaulted(object sender, EventArgs e)
        {
            EventServiceHost.traceSource.TraceEvent(TraceEventType.Warning, 0, "EventService WCF Service faulted");
        }

        private ServiceHost serviceHost;

        /// <summary>
        /// Static, so every host instance writes to the same "EventService" trace source.
        /// </summary>
        private static readonly TraceSource traceSource = new TraceSource("EventService");
    }
}
