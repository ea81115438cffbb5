using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Alrinor.Scanning.Control;

namespace Alrinor.Scanning.Remote
{
    /// <summary>
    /// Definition of a UDP device discovery mechanism
    /// </summary>
    public static class UDPDiscovery
    {
        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(SystemInfo));

        /// <summary>
        /// Address the magic message is sent to: the broadcast address, unless set to one machine
        /// (for example 127.0.0.1).
        /// </summary>
        public static IPAddress DiscoveryAddress { get; set; } = IPAddress.Broadcast;

        /// <summary>
        /// This method sends a UDP magic message to the broadcast address on the UDPDISCOVERYPORT
        /// and collects all answers in the given time
        /// </summary>
        /// <returns> a list of IP endpoints</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<SystemInfo, IPEndPoint> GetDevices()
        {
            return GetDevices(TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// This method sends a UDP magic message to the broadcast address on the UDPDISCOVERYPORT
        /// and collects all answers in the given time
        /// </summary>
        /// <param name="listeningTime">Time to wait for new devices</param>
        /// <returns> a list of IP endpoints</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<SystemInfo, IPEndPoint> GetDevices(TimeSpan listeningTime)
        {
            // Broadcasts once from each local IPv4 address, so a scanner reachable on several
            // adapters is still found.
            IPAddress[] localhosts = Dns.GetHostAddresses(Dns.GetHostName()); // localhost adapters

            Dictionary<SystemInfo, IPEndPoint> deviceList = new Dictionary<SystemInfo, IPEndPoint>();
            byte[] sendbuf = Encoding.ASCII.GetBytes("hello");
            IPEndPoint ep = new IPEndPoint(DiscoveryAddress, 51778); // broadcast
            foreach (IPAddress host in localhosts)
            {
                if (host.AddressFamily != AddressFamily.InterNetworkV6)
                {
                    // Port 0 lets the system pick a free port for each adapter. The answers come
                    // back to that port.
                    UdpClient udpclient = new UdpClient(new IPEndPoint(host, 0));// use an available port
                    udpclient.EnableBroadcast = true; // enable the system to send broadcast stuff
                    IPEndPoint receiveEndpoint = new IPEndPoint(IPAddress.None, 0);
                    try
                    {
                        udpclient.Send(sendbuf, sendbuf.Length, ep);
                        bool questionActive = true;
                        // The listening time is restarted after every answer, so the total wait
                        // can exceed listeningTime while scanners keep replying.
                        while (questionActive)
                        {
                            // wait until someone answers
                            DateTime start = DateTime.Now;
                            while (udpclient.Available == 0 && questionActive != false)
                            {
                                Thread.Sleep(TimeSpan.FromMilliseconds(10));
                                if (DateTime.Now - start > listeningTime)
                                {
                                    questionActive = false; // stop discovery after timeout expires
                                }
                            }

                            if (udpclient.Available != 0)
                            {
                                byte[] answer = udpclient.Receive(ref receiveEndpoint);
                                using (MemoryStream stream = new MemoryStream(answer))
                                {
                                    // Each answer has to deserialize as a SystemInfo. An
                                    // unreadable answer ends the search on this adapter, because
                                    // the empty catch then ends the loop.
                                    var systemInfo = (SystemInfo)Serializer.ReadObject(stream);

                                    // Duplicate equality depends on SystemInfo's Equals and
                                    // GetHashCode. When a device answers more than once, the first
                                    // endpoint it answered from is kept.
                                    if (deviceList.ContainsKey(systemInfo) == false)
                                    {
                                        deviceList[systemInfo] = receiveEndpoint;
                                    }
                                }

                            }
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // The socket is always closed, even if sending or receiving threw.
                        udpclient.Close();
                    }
                }
            }
            return deviceList;
        }
    }


}
