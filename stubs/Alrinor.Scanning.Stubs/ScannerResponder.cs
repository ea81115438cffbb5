// Stand-in for scanners on the network, for tests only. It answers the discovery message
// "hello" of Remote.UDPDiscovery on 127.0.0.1:51778 with one datagram per scanner it stands
// for, each the scanner's SystemInfo as DataContract XML, sent back to the asking endpoint.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Alrinor.Scanning.Control;

namespace Alrinor.Scanning.Stubs
{
    public sealed class ScannerResponder : IDisposable
    {
        public const int Port = 51778;

        private readonly UdpClient _socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
        private readonly SystemInfo[] _scanners;
        private readonly Thread _thread;
        private volatile bool _stopped;

        public ScannerResponder(params SystemInfo[] scanners)
        {
            _scanners = scanners;
            _socket.Client.ReceiveTimeout = 100;
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        private void Serve()
        {
            var serializer = new DataContractSerializer(typeof(SystemInfo));
            while (!_stopped)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] request;
                try { request = _socket.Receive(ref from); }
                catch (SocketException) { continue; } // receive timeout: look at _stopped again
                if (Encoding.ASCII.GetString(request) != "hello")
                    continue;
                foreach (var scanner in _scanners)
                {
                    using (var stream = new MemoryStream())
                    {
                        serializer.WriteObject(stream, scanner);
                        _socket.Send(stream.ToArray(), (int)stream.Length, from);
                    }
                }
            }
        }

        public void Dispose()
        {
            _stopped = true;
            _thread.Join();
            _socket.Close();
        }
    }
}
