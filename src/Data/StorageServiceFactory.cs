/*
 * Builds client channels to a storage service over WCF. Create rewrites an address equal to one of
 * this host's own IP addresses to "localhost", then picks a named-pipe binding for localhost and a
 * TCP binding otherwise. GetServiceUrl derives the endpoint URL from that binding's type. Create
 * then lifts each operation's serializer item limit and opens the channel before returning it.
 * Each binding getter returns a new unsecured binding with unlimited timeouts and streamed
 * responses.
 */
using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Alrinor.Scanning.Control;
using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning.Data
{
    public static class StorageServiceFactory
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static String GetServiceUrl(String address, Binding b)
        {
            // A null address yields a null URL instead of an exception.
            if (address == null)
            {
                return null;
            }

            if (b is NetTcpBinding)
            {
                return String.Format("net.tcp://{0}:{1}/{2}", address, 10100, "StorageService");
            }

            if (b is NetNamedPipeBinding)
            {
                // Pipe URLs carry no port.
                return String.Format("net.pipe://{0}/{1}", address, "StorageService");
            }

            if (b is WebHttpBinding)
            {
                return String.Format("http://{0}:{1}/{2}", address, 14945, "StorageService");
            }

            throw new NotImplementedException();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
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

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Binding GetNamedPipeBinding()
        {
            // Unlike the TCP and HTTP bindings, message and array sizes here are capped at
            // 52428800 bytes, which is 50 × 1024 × 1024.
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

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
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

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IStorageService Create(string address)
        {
            // Each local address is compared by its string form, so only an exact textual match
            // such as an IP literal is rewritten; the machine's own host name is not.
            var addresses = Dns.GetHostAddresses(Dns.GetHostName());
            if (addresses.Any(a => a.ToString() == address))
            {
                address = "localhost";
            }

            // This test runs after the rewrite, so a local IP address also gets the pipe binding.
            var binding = address == "localhost" ? GetNamedPipeBinding() : GetNetTcpBinding();
            var url = GetServiceUrl(address, binding);

            var factory = new ChannelFactory<IStorageService>(binding);

            // The behaviors are changed before CreateChannel so the raised limit is in place when
            // the channel is built.
            foreach (var operation in factory.Endpoint.Contract.Operations)
            {
                foreach (var dataContractBehavior in operation.Behaviors.OfType<DataContractSerializerOperationBehavior>())
                {
                    dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
                }
            }

            var src = factory.CreateChannel(new EndpointAddress(url));
            // Opening the proxy here makes connection failures surface in Create instead of on the
            // first service call.
            var storageServiceItf = (ICommunicationObject)src;

            storageServiceItf.Open();
            return src;
        }
    }
}
