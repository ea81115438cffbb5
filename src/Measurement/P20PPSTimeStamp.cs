/*
 * Pairs a PPS timestamp with an id; the constructor sets both, and code outside the class can only
 * read them.
 */
namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// P20 PPS timestamp
    /// </summary>
    public class P20PPSTimeStamp
    {
        public ulong TimeStamp { get; private set; }
        public uint Id { get; private set; }
        public P20PPSTimeStamp(ulong timeStamp, uint id)
        {
            TimeStamp = timeStamp;
            Id = id;
        }
    }
}
