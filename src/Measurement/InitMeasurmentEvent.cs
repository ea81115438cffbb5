using System;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Event args that get send when measurement starts
    /// </summary>
    public class InitMeasurementEventArgs : PxxEventArgs
    {
        public Guid ProjectId;
        public Guid SetupId;

        public InitMeasurementEventArgs(Guid projectId, Guid setupId)
        {
            ProjectId = projectId;
            SetupId = setupId;
        }

        /// <summary>
        /// Creates an eventdata object based on the subscriptionHandle and the additional parameters in the class
        /// </summary>
        /// <param name="subscriptionHandle">subscription handle of the spesific subscription</param>
        public override EventData CreateEventData(long subscriptionHandle)
        {
            // Builds the serializable form of this event for one subscriber.
            return new InitMeasurementEventData(subscriptionHandle, this);
        }
    }

    /// <summary>
    /// The data contract sent to subscribers; the two ids are the only members carried beyond the
    /// base event data.
    /// </summary>
    [DataContract]
    public class InitMeasurementEventData : EventData
    {
        [DataMember]
        public Guid ProjectId { get; private set; }
        [DataMember]
        public Guid SetupId { get; private set; }

        public InitMeasurementEventData(long subscriptionHandle, InitMeasurementEventArgs eventArgs)
            : base(subscriptionHandle: subscriptionHandle)
        {
            this.ProjectId = eventArgs.ProjectId;
            this.SetupId = eventArgs.SetupId;
        }

        public override EventArgs EventArgs
        {
            get
            {
                // A new args object is built on every read, so callers get equal values but never
                // the instance that raised the event.
                return new InitMeasurementEventArgs(this.ProjectId, this.SetupId);
            }
        }
    }
}
