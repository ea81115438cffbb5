using System.Runtime.Serialization;

namespace Alrinor.Scanning.Control
{
    /// <summary>
    /// Only the [DataMember] properties are serialized. DataContractSerializer skips the
    /// constructor on deserialization and writes them through their private setters.
    /// </summary>
    [DataContract]
    public class PowerInfo
    {
        #region members

        private PowerSourceInfo _intBattery1;
        private PowerSourceInfo _intBattery2;
        private PowerSourceInfo _external;

        #endregion

        #region c'tor

        /// <summary>
        /// Constructor for <see cref="PowerInfo"/>.
        /// </summary>
        public PowerInfo(PowerSourceInfo intBatt1, PowerSourceInfo intBatt2, PowerSourceInfo ext)
        {
            // Arguments are stored as given, with no null check, so any of the three sources may
            // be null and serialize as null.
            IntBattery1 = intBatt1;
            IntBattery2 = intBatt2;
            External = ext;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the <see cref="PowerSourceInfo"/> of the first scanner's internal battery.
        /// </summary>
        [DataMember]
        public PowerSourceInfo IntBattery1
        {
            get { return _intBattery1; }
            private set { _intBattery1 = value; }
        }

        /// <summary>
        /// Gets the <see cref="PowerSourceInfo"/> of the second scanner's internal battery.
        /// </summary>
        [DataMember]
        public PowerSourceInfo IntBattery2
        {
            get { return _intBattery2; }
            private set { _intBattery2 = value; }
        }

        /// <summary>
        /// Gets the <see cref="PowerSourceInfo"/> of the scanner's external power supply.
        /// </summary>
        [DataMember]
        public PowerSourceInfo External
        {
            get { return _external; }
            private set { _external = value; }
        }
    }

    #endregion
}
