using System.Runtime.Serialization;

namespace Alrinor.Scanning.ScanControl
{
    /// <summary>
    /// This class contains information about the results of the time stamp synchronisation.
    /// </summary>
    [DataContract]
    public class SynchInfo
    {
        /// <summary>
        /// Gets the synchronisation counter (increments for every received PPS impulse)
        /// </summary>
        [DataMember]
        public int SynchronisationCounter { get; set; }

        /// <summary>
        /// Gets the last received NMEA message.
        /// Might be  null if no NMEA message has been received since a connection was established
        ///  or when it could not be read correctly.
        /// </summary>
        [DataMember]
        public string LastReceivedNmeaMessage { get; set; }

        /// <summary>
        /// Gets the NMEA checksum failure counter (increments for every NMEA message with an invalid checksum)
        /// </summary>
        [DataMember]
        public int NmeaChecksumFailureCounter { get; set; }

        /// <summary>
        /// Gets the NMEA without PPS counter (increments for every NMEA message without a successful PPS synchronisation)
        /// </summary>
        [DataMember]
        public int NmeaWithoutPpsCounter { get; set; }

        /// <summary>
        /// Gets the total drift in milliseconds (i.e. the time of the last PPS minus the las NMEA message time stamp)
        /// </summary>
        [DataMember]
        public double TotalDriftInMs { get; set; }

        /// <summary>
        /// Gets the drift in ppm (parts per million, i.e. increase/decrease of the Wintec clock frequency to keep in sync with the Garmin clock)
        /// </summary>
        [DataMember]
        public double DriftInPpm { get; set; }
    }
}
