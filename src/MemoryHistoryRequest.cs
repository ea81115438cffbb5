/*
 * WCF message contract requesting a memory-history image; every parameter is a SOAP header, so the
 * message carries no body.
 */
using System.ServiceModel;

namespace Alrinor.Scanning
{
    [MessageContract]
    public class MemoryHistoryRequest
    {
        public MemoryHistoryRequest()
        {
        }

        /// <summary>
        /// bootnumber fills BootSequence, and MaxMem is 400 when the argument is omitted.
        /// </summary>
        public MemoryHistoryRequest(int bootnumber, int width, int height, double zoom, double backTimeIntervals, ulong maxmem = 400)
        {
            BootSequence = bootnumber;
            Width = width;
            Height = height;
            Zoom = zoom;
            BackTimeIntervals = backTimeIntervals;
            MaxMem = maxmem;
        }

        #region Request Parameter

        [MessageHeader]
        public int BootSequence { get; set; }

        [MessageHeader]
        public int Width { get; set; }

        [MessageHeader]
        public int Height { get; set; }

        [MessageHeader]
        public ulong MaxMem { get; set; }

        [MessageHeader]
        public double Zoom { get; set; }

        [MessageHeader]
        public double BackTimeIntervals { get; set; }

        #endregion
    }
}
