namespace Alrinor.Scanning.Measurement
{
    using System;
    using System.Runtime.Serialization;
    using Alrinor.Scanning.Control;

    /// <summary>
    /// Event arguments for the WakeUpInfoChanged event.
    /// </summary>
    public class WakeUpInfoChangedEventArgs : PxxEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WakeUpInfoChangedEventArgs"/> class.
        /// </summary>
        /// <param name="wakeUpInfo">The new <see cref="WakeUpInfo"/></param>
        public WakeUpInfoChangedEventArgs(WakeUpInfo wakeUpInfo)
        {
            // The same instance is kept as given, and a null value is stored without any check.
            this.WakeUpInfo = wakeUpInfo;
        }

        /// <summary>
        /// Gets the new WakeUpInfo.
        /// </summary>
        public WakeUpInfo WakeUpInfo { get; private set; }

        /// <summary>
        /// See <see cref="PxxEventArgs.CreateEventData"/>.
        /// </summary>
        public override EventData CreateEventData(long subscriptionHandle)
        {
            // Turns the event into serializable data tied to the subscriber's handle, which is how
            // the event travels to subscribers.
            return new WakeUpInfoChangedData(subscriptionHandle, this);
        }
    }

    /// <summary>
    /// Event data for the WakeUpInfoChanged event.
    /// </summary>
    [DataContract]
    public class WakeUpInfoChangedData : EventData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WakeUpInfoChangedData"/> class.
        /// </summary>
        /// <param name="subscriptionHandle">The subscription handle to include in the data.</param>
        /// <param name="eventArgs">The <see cref="WakeUpInfoChangedEventArgs"/> that the data is created from.</param>
        public WakeUpInfoChangedData(long subscriptionHandle, WakeUpInfoChangedEventArgs eventArgs) : base(subscriptionHandle)
        {
            // Only WakeUpInfo is carried across, so any other state in the event arguments is not
            // transmitted.
            this.WakeUpInfo = eventArgs.WakeUpInfo;
        }

        /// <summary>
        /// Gets the new wake-up info.
        /// </summary>
        [DataMember]
        public WakeUpInfo WakeUpInfo { get; private set; }
       
        /// <summary>
        /// See <see cref="EventData.EventArgs"/>.
        /// </summary>
        public override EventArgs EventArgs
        {
            // Builds new event arguments on every read, so two reads never return the same object.
            get { return new WakeUpInfoChangedEventArgs(this.WakeUpInfo); }
        }
    }
}
