/*
 * WCF message contract for a memory-history image. Size, boot count, boot time and time range
 * travel as SOAP headers, and the raw bytes as the message body. Data and the serializer share one
 * backing field through the private _Data member.
 */
using System.ServiceModel;

namespace Alrinor.Scanning
{
    [MessageContract]
    public class MemoryHistory
    {
        private byte[] _data;

        public MemoryHistory()
        {
        }

        public MemoryHistory(int width, int height, int bootCount, 
            System.DateTime? bootTime, System.DateTime? fromTime, System.DateTime? toTime, bool isCurrent, byte[] data)
        {
            Width = width;
            Height = height;
            BootCount = bootCount;
            BootTime = bootTime;
            FromTime = fromTime;
            ToTime = toTime;
            IsCurrent = isCurrent;
            _data = data;
        }

        [MessageHeader]
        public int Width { get; internal set; }

        [MessageHeader]
        public int Height { get; internal set; }

        [MessageHeader]
        public int BootCount { get; internal set; }

        [MessageHeader]
        public System.DateTime? FromTime { get; internal set; }

        [MessageHeader]
        public System.DateTime? ToTime { get; internal set; }

        [MessageHeader]
        public System.DateTime? BootTime { get; internal set; }

        [MessageHeader]
        public bool IsCurrent { get; internal set; }

        /// <summary>
        /// Kept private so only the serializer sees the body member; reading it never yields null,
        /// since a missing array reads as empty.
        /// </summary>
        [MessageBodyMember]
        private byte[] _Data
        {
            get { return _data ?? new byte[0]; }
            set { _data = value; }
        }

        public byte[] Data
        {
            get { return _Data; }
            internal set { _Data = value; }
        }
    }
}
