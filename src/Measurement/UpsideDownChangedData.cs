using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Data container used when transmitting data over the compact messaging bus.
    /// </summary>
    [DataContract]
    public class UpsideDownChangedData : EventData
    {
        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="subscriptionHandle"></param>
        /// <param name="eventArgs"></param>
        public UpsideDownChangedData(long subscriptionHandle, UpsideDownEventArgs eventArgs)
            : base(subscriptionHandle)
        {
            // Only the flag is copied from the event args; the args object itself is not kept. A
            // null eventArgs throws here, after the base constructor has already run.
            UpsideDown = eventArgs.UpsideDown;
        }

        /// <summary>
        /// Indicates if the scanner head is upside down <c>true</c> or not <c>false</c>
        /// </summary>
        [DataMember]
        public bool UpsideDown { get; private set; }

        /// <summary>
        /// The <see cref="EventArgs"/> object that corresponds to this instance.
        /// </summary>
        public override System.EventArgs EventArgs
        {
            // Each read builds a new UpsideDownEventArgs from the serialized flag, so callers
            // never get the original args object back and two reads return different instances.
            // Any property added to the event args must also be added to this class and passed
            // here, or it is lost on the way through the bus.
            get { return new UpsideDownEventArgs(UpsideDown); }
        }
    }
}
