using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Represents the server destination for a AlrinorScanStore
    /// transfer.
    /// </summary>
    [DataContract]
    public class ScanStoreDestination
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScanStoreDestination"/> class.
        /// </summary>
        /// <param name="protocol">The protocol to use.</param>
        /// <param name="serverDnsName">The server DNS name.</param>
        /// <param name="serverPort">The server port.</param>
        public ScanStoreDestination(ScanStoreProtocol protocol, string serverDnsName, int serverPort)
        {
            // Values are stored as given; no check is made on the DNS name or port range. Setters
            // are private, so these are only changed here or when the serializer populates the
            // members.
            Protocol = protocol;
            ServerDnsName = serverDnsName;
            ServerPort = serverPort;
        }


        /// <summary>
        /// Gets the protocol.
        /// </summary>
        /// <value>The protocol.</value>
        [DataMember]
        public ScanStoreProtocol Protocol { get; private set; }


        /// <summary>
        /// Gets the DNS name of the server.
        /// </summary>
        /// <value>The DNS name of the server.</value>
        [DataMember]
        public string ServerDnsName { get; private set; }

        /// <summary>
        /// Gets the server port.
        /// </summary>
        /// <value>The server port.</value>
        [DataMember]
        public int ServerPort { get; private set; }
    }
}
