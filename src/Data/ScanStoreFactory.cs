/*
 * Builds WCF client channels to a ScanStore service, along with the URLs and bindings they need.
 * Create resolves a local IP to localhost, forms a net.tcp URL from address and port, raises
 * MaxItemsInObjectGraph on each contract operation and opens the channel before returning it.
 * CreateTcp does the same lookup and builds the same URL, but returns the channel without raising
 * that limit or calling Open. The two GetServiceUrl overloads differ only in whether the caller
 * passes the port or the binding type decides it.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Alrinor.Scanning.Data
{
    public static class ScanStoreFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Version GetScanStoreVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String GetServiceUrl(String address, Binding b)
        {
            // Only WebHttpBinding gets 14845; every other binding, named pipes included, gets
            // ScanStoreConnection.DefaultNetTcpPort, which the named-pipe URL then ignores.
            var port = b is WebHttpBinding ? 14845 : ScanStoreConnection.DefaultNetTcpPort;
            return GetServiceUrl(address, port, b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String GetServiceUrl(String address, Int32 port, Binding b)
        {
            if (address == null)
            {
                return null;
            }

            if (b is NetTcpBinding)
            {
                return String.Format("net.tcp://{0}:{1}/{2}", address, port, "ScanStore");
            }

            if (b is NetNamedPipeBinding)
            {
                return String.Format("net.pipe://{0}/{1}", address, "ScanStore");
            }

            if (b is WebHttpBinding)
            {
                return String.Format("http://{0}:{1}/{2}", address, port, "ScanStore");
            }

            throw new NotImplementedException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Binding GetNetTcpBinding()
        {
            return new NetTcpBinding
            {
                MaxReceivedMessageSize = Int32.MaxValue,
                ReaderQuotas = { MaxArrayLength = Int32.MaxValue },
                TransferMode = TransferMode.StreamedResponse,
                ReceiveTimeout = TimeSpan.MaxValue,
                OpenTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue,
                Security = { Mode = SecurityMode.None }
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Binding GetNamedPipeBinding()
        {
            // Caps the received message size at 52428800 bytes (50 × 1024 × 1024) and array length
            // at the same number of elements, instead of the Int32.MaxValue the TCP and HTTP
            // bindings here use, so WCF rejects a larger reply over a named pipe.
            return new NetNamedPipeBinding
            {
                MaxReceivedMessageSize = 52428800,
                ReaderQuotas = { MaxArrayLength = 52428800 },
                TransferMode = TransferMode.StreamedResponse,
                ReceiveTimeout = TimeSpan.MaxValue,
                OpenTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue,
                Security = { Mode = NetNamedPipeSecurityMode.None }
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Binding GetHttpBinding()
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
        public static IScanStore CreateTcp(String address, Int32 port = 1000)
        {
            var addresses = Dns.GetHostAddresses(Dns.GetHostName());
            if (addresses.Any(a => a.ToString() == address))
            {
                address = "localhost";
            }

            var binding = GetNetTcpBinding();
            var url = GetServiceUrl(address, port, binding);
            return ChannelFactory<IScanStore>.CreateChannel(binding, new EndpointAddress(url));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IScanStore Create(String address)
        {
            return Create(address, ScanStoreConnection.DefaultNetTcpPort);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IScanStore Create(String address, Int32 port)
        {
            var addresses = Dns.GetHostAddresses(Dns.GetHostName());
            if (addresses.Any(a => a.ToString() == address))
            {
                address = "localhost";
            }

            var binding = GetNetTcpBinding();
            var url = GetServiceUrl(address, port, binding);

            var factory = new ChannelFactory<IScanStore>(binding);

            // Each operation's DataContractSerializerOperationBehavior limits how many objects one
            // message may hold. Setting it to Int32.MaxValue lets large object graphs through, and
            // it must be done before CreateChannel, which opens the factory and applies these
            // behaviors.
            foreach (var operation in factory.Endpoint.Contract.Operations)
            {
                foreach (var dataContractBehavior in operation.Behaviors.OfType<DataContractSerializerOperationBehavior>())
                {
                    dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
                }
            }

            var src = factory.CreateChannel(new EndpointAddress(url));
            var scanStoreItf = (ICommunicationObject)src;

            // Opening here makes connection failures surface from Create rather than on the first
            // service call.
            scanStoreItf.Open();
            return src;
        }
    }
}
