using System;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Event arguments that indicate which power source has been selected for use by the scanner.
    /// </summary>
    public class ActivePowerSourceChangedArgs : PxxEventArgs
    {
        public ActivePowerSourceChangedArgs(PowerSourceSelectedId activePowerSource)
        {
            ActivePowerSource = activePowerSource;
        }

        public PowerSourceSelectedId ActivePowerSource { get; private set; }

        /// <summary>
        /// Converts the event into its serializable data form for the subscription.
        /// </summary>
        public override EventData CreateEventData(long subscriptionHandle)
        {
            return new ActivePowerSourceChangedData(subscriptionHandle, this);
        }
    }

    /// <summary>
    /// Indicates which power source has been selected for use by the scanner.
    /// </summary>
    [DataContract]
    public class ActivePowerSourceChangedData : EventData
    {
        /// <summary>
        /// Data-contract form of the event; only ActivePowerSource is a data member here, next to
        /// what the EventData base carries.
        /// </summary>
        public ActivePowerSourceChangedData(long subscriptionHandle, ActivePowerSourceChangedArgs eventArgs) : base(subscriptionHandle)
        {
            ActivePowerSource = eventArgs.ActivePowerSource;
        }

        [DataMember]
        public PowerSourceSelectedId ActivePowerSource { get; private set; }

        public override EventArgs EventArgs
        {
            // Rebuilds a fresh args object on each get rather than returning a stored instance.
            get { return new ActivePowerSourceChangedArgs(ActivePowerSource);}
        }
    }
}
