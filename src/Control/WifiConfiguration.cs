using System.Runtime.Serialization;

namespace Alrinor.Scanning.Control
{
    /// <summary>
    ///     WiFi Configuration
    /// </summary>
    [DataContract]
    public class WifiConfiguration
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="WifiConfiguration" /> class.
        /// </summary>
        public WifiConfiguration()
        {
            // The strings start empty rather than null, so readers can use them without null
            // checks.
            SSID = "";
            IPAddress = "";
            Gateway = "";
            SubnetMask = "";
            Key = "";
            // A new configuration starts switched off, set to ad hoc, in unknown state.
            WifiSwitch = WifiSwitch.Off;
            WifiConnectionType = WifiConnectionType.AdHoc;
            State = WifiState.Unknown;
        }

        /// <summary>
        ///     Gets or sets the SSID.
        /// </summary>
        /// <value>
        ///     The SSID.
        /// </value>
        [DataMember]
        public string SSID { get; set; }

        /// <summary>
        ///     Gets or sets the IP Address.
        /// </summary>
        /// <value>
        ///     The IP Address.
        /// </value>
        [DataMember]
        public string IPAddress { get; set; }

        /// <summary>
        ///     Gets or sets the Gateway.
        /// </summary>
        /// <value>
        ///     The Gateway.
        /// </value>
        [DataMember]
        public string Gateway { get; set; }

        /// <summary>
        ///     Gets or sets the subnet mask.
        /// </summary>
        /// <value>
        ///     The subnet mask.
        /// </value>
        [DataMember]
        public string SubnetMask { get; set; }

        /// <summary>
        ///     Gets or sets the state of the WiFi.
        /// </summary>
        /// <value>
        ///     The state of the WiFi.
        /// </value>
        [DataMember]
        public WifiState State { get; set; }

        /// <summary>
        ///     Gets or sets the state of the WiFi switch.
        /// </summary>
        /// <value>
        ///     The state of the WiFi switch.
        /// </value>
        [DataMember]
        public WifiSwitch WifiSwitch { get; set; }

        /// <summary>
        ///     Gets or sets the type of the Wifi connection.
        /// </summary>
        /// <value>
        ///     The type of the Wifi connectio.
        /// </value>
        [DataMember]
        public WifiConnectionType WifiConnectionType { get; set; }

        /// <summary>
        ///     Gets or sets the Wi-Fi key.
        /// </summary>
        /// <value>
        ///     The Wi-Fi key.
        /// </value>
        [DataMember]
        public string Key { get; set; }
    }
}
