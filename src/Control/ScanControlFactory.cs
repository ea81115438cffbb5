/*
 * Builds client connections to a remote ScanControl service over WCF. Create maps the caller's
 * address to localhost when it names one of this machine's own IP addresses. It then takes the
 * NetTcp binding, turns address and binding into a URL with GetServiceURL, and opens a channel on
 * it; Open on an instance just forwards to Create. The binding getters raise message, buffer and
 * array limits to Int32.MaxValue, stream responses, set the receive, open and send timeouts to
 * TimeSpan.MaxValue and turn transport security off.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Alrinor.Scanning.Control
{
    public class ScanControlFactory : IScanControlFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String GetServiceURL(String address, Binding b)
        {
            if (address == null)
            {
                return null;
            }

            if (b is NetTcpBinding)
            {
                return String.Format("net.tcp://{0}:{1}/{2}", address, 10000, "ScanControl");
            }

            if (b is NetNamedPipeBinding)
            {
                return String.Format("net.pipe://{0}/{1}", address, "ScanControl");
            }

            if (b is WebHttpBinding)
            {
                return String.Format("http://{0}:{1}/{2}", address, 14845, "ScanControl");
            }

            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Binding GetNetTcpBinding()
        {
            var binding = new NetTcpBinding
            {
                MaxReceivedMessageSize = Int32.MaxValue,
                ReaderQuotas = { MaxArrayLength = Int32.MaxValue, MaxBytesPerRead = Int32.MaxValue },
                TransferMode = TransferMode.StreamedResponse,
                MaxBufferSize = Int32.MaxValue,
                ReceiveTimeout = TimeSpan.MaxValue,
                OpenTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue,
            };
            binding.Security.Mode = SecurityMode.None;
            return binding;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Binding GetNamedPipeBinding()
        {
            var binding = new NetNamedPipeBinding
            {
                MaxReceivedMessageSize = Int32.MaxValue,
                ReaderQuotas = { MaxArrayLength = Int32.MaxValue, MaxBytesPerRead = Int32.MaxValue },
                TransferMode = TransferMode.StreamedResponse,
                MaxBufferSize = Int32.MaxValue,
                ReceiveTimeout = TimeSpan.MaxValue,
                OpenTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue,
            };
            binding.Security.Mode = NetNamedPipeSecurityMode.None;
            return binding;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Binding GetRestBinding()
        {
            return new WebHttpBinding
            {
                MaxReceivedMessageSize = Int32.MaxValue,
                ReaderQuotas = { MaxArrayLength = Int32.MaxValue, MaxBytesPerRead = Int32.MaxValue },
                TransferMode = TransferMode.StreamedResponse,
                MaxBufferSize = Int32.MaxValue,
                ReceiveTimeout = TimeSpan.MaxValue,
                OpenTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue,
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IScanControl Create(String address)
        {
            // Compares the address against the string form of each local IP address, so a host
            // name or a differently written IP never matches and is used as given.
            var addresses = Dns.GetHostAddresses(Dns.GetHostName());
            if (addresses.Any(a => a.ToString() == address))
            {
                address = "localhost";
            }

            var binding = GetNetTcpBinding();
            var url = GetServiceURL(address, binding);
            var controlProxy = ChannelFactory<IScanControl>.CreateChannel(binding, new EndpointAddress(url));
            var controlObject = (ICommunicationObject)controlProxy;
            controlObject.Open();
            return controlProxy;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IScanControl Open(String address)
        {
            return Create(address);
        }
    }
}
