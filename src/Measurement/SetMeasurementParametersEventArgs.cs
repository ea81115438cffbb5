/*
 * Carries one flag, whether a scan parameter changed, between the event service and its clients.
 * The event args build a serializable data object for a subscription handle, and that data object
 * rebuilds new event args from the flag it stores.
 */
using System;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Measurement
{
    public class SetMeasurementParametersEventArgs : PxxEventArgs
    {
        public bool ScanParameterChanged;

        public SetMeasurementParametersEventArgs(bool scanParameterChanged)
        {
            this.ScanParameterChanged = scanParameterChanged;
        }

        /// <summary>
        /// Binds this event's flag to the given subscription handle so it can be transported.
        /// </summary>
        public override EventData CreateEventData(long subscriptionHandle)
        {
            return new SetMeasurementParametersEventData(subscriptionHandle, this);
        }
    }

    [DataContract]
    public class SetMeasurementParametersEventData : EventData
    {
        public SetMeasurementParametersEventData(long subscriptionHandle, SetMeasurementParametersEventArgs eventArgs)
            :base(subscriptionHandle)
        {
            this.ScanParameterChanged = eventArgs.ScanParameterChanged;
        }

        public override System.EventArgs EventArgs
        {
            // Returns a new args object on every read, so changes made to one instance never reach
            // the stored data.
            get { return new SetMeasurementParametersEventArgs(this.ScanParameterChanged); }
        }

        [DataMember()]
        public bool ScanParameterChanged { get; private set; }
    }
}
