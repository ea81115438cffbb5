/*
 * Builds WCF client channels to an event service. Create maps an address of this machine to
 * "localhost" and always picks the net.tcp binding. It forms the endpoint URL through
 * GetServiceUrl and opens the channel before returning it; Open is the interface entry and just
 * calls Create. GetServiceUrl also knows the named-pipe and HTTP URL forms that match the other
 * two binding builders.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.ServiceModel;
namespace Alrinor.Scanning.Measurement
{
    public class EventServiceFactory: IEventServiceFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetServiceUrl(string address, System.ServiceModel.Channels.Binding b)
        {
            if (address == null) return null;
            if (b is NetTcpBinding)
            {
                return string.Format("net.tcp://{0}:{1}/{2}", address, 10000, "EventService");
            }
            if (b is NetNamedPipeBinding)
            {
                return string.Format("net.pipe://{0}/{1}", address, "EventService");
            }
            if (b is WebHttpBinding)
            {
                return string.Format("http://{0}:{1}/{2}", address, 14845, "EventService");
            }

            throw new NotSupportedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.ServiceModel.Channels.Binding GetNetTcpBinding()
        {
            // Size quotas are raised to Int32.MaxValue and every timeout is TimeSpan.MaxValue, so
            // large replies and idle connections are not cut off by WCF limits. StreamedResponse
            // streams replies while requests stay buffered, and security mode is None.
            return new NetTcpBinding()
            {
                MaxReceivedMessageSize = Int32.MaxValue,
                ReaderQuotas = { MaxArrayLength = Int32.MaxValue, MaxBytesPerRead = Int32.MaxValue },
                TransferMode = TransferMode.StreamedResponse,
                MaxBufferSize = Int32.MaxValue,
                ReceiveTimeout = TimeSpan.MaxValue,
                OpenTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue,
                Security = { Mode = System.ServiceModel.SecurityMode.None }
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.ServiceModel.Channels.Binding GetNamedPipeBinding()
        {
            // Uses the same limits and timeouts as the TCP binding. Named pipes reach only the
            // local machine, matching the host-only net.pipe URL.
            return new NetNamedPipeBinding
            {
                MaxReceivedMessageSize = Int32.MaxValue,
                ReaderQuotas = { MaxArrayLength = Int32.MaxValue, MaxBytesPerRead = Int32.MaxValue },
                TransferMode = TransferMode.StreamedResponse,
                MaxBufferSize = Int32.MaxValue,
                ReceiveTimeout = TimeSpan.MaxValue,
                OpenTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue,
                Security = { Mode = NetNamedPipeSecurityMode.None }
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.ServiceModel.Channels.Binding GetRestBinding()
        {
            // Pairs with the http URL form on port 14845. No security mode is set here, unlike the
            // other two bindings.
            return new WebHttpBinding()
            {
                MaxReceivedMessageSize = Int32.MaxValue,
                ReaderQuotas = { MaxArrayLength = Int32.MaxValue, MaxBytesPerRead = Int32.MaxValue },
                TransferMode = TransferMode.StreamedResponse,
                MaxBufferSize = Int32.MaxValue,
                ReceiveTimeout = TimeSpan.MaxValue,
                OpenTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEventService Create(string address)
        {
            var hostIPs = Dns.GetHostAddresses(Dns.GetHostName());
            // Only an exact match with the string form of a local IP address is replaced. A host
            // name for this machine passes through unchanged.
            if (hostIPs.Any(a => a.ToString() == address)) address = "localhost";

            System.ServiceModel.Channels.Binding b = GetNetTcpBinding();

            var url = GetServiceUrl(address, b);
            IEventService es = System.ServiceModel.ChannelFactory<IEventService>.CreateChannel(b, new EndpointAddress(url));

            // for NetTcpBinding it will open the channel 
            var comms = es as System.ServiceModel.ICommunicationObject;
            // Opening here means a failure to open is thrown from Create, and callers receive a
            // channel that is already open.
            comms.Open();

            return es;
        }


        #region [ IEventServiceFactory members ]

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEventService Open(string address)
        {
            return Create(address);
        }

        #endregion
    }
}
