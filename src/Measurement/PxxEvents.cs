/*
 * Defines event args that can convert themselves into serializable EventData, and the data
 * contracts sent to polling clients, with PowerInfo as the shown pair. A subscription callback
 * calls CreateEventData on the args with its subscription id; the resulting EventData is
 * serialized to the client, and its EventArgs property rebuilds equivalent args from the
 * transferred fields.
 */
using System;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Measurement
{
    public abstract class PxxEventArgs : EventArgs
    {
        public abstract EventData CreateEventData( long subscriptionHandle );
    }

    ////////////////////////////////////////////////////////////////////////////

    public class PowerInfoChangedArgs : PxxEventArgs
    {
        public PowerInfoChangedArgs( Alrinor.Scanning.Control.PowerInfo powerInfo )
        {
            PowerInfo = powerInfo;
        }

        public Alrinor.Scanning.Control.PowerInfo PowerInfo { get; private set; }

        public override EventData CreateEventData(long subscriptionHandle)
        {
            return new PowerInfoChangedData(subscriptionHandle,this);
        }
    }

    ////////////////////////////////////////////////////////////////////////////

    [DataContract]
    [KnownType("EventDataKnownTypes")]
    public abstract class EventData
    {
        public abstract EventArgs EventArgs { get; }

        #region Construction

        protected EventData(long subscriptionHandle)
        {
            SubscriptionHandle = subscriptionHandle;
        }

        /// <summary>
        /// The KnownType attribute names this method, so the data contract serializer calls it to
        /// learn which subclasses may appear where EventData is declared; an EventData subclass
        /// missing from this list cannot be serialized as EventData.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Type> EventDataKnownTypes()
        {
            yield return typeof(NotificationData);
            yield return typeof(ScanParametersChangedData);
            yield return typeof(ScanControlStateChangedData);
            yield return typeof(ActivePowerSourceChangedData);
            yield return typeof(PowerInfoChangedData);
            yield return typeof(ProgressChangedData);
            yield return typeof(DiskInfoChangedData);
            yield return typeof(WakeUpInfoChangedData);
            yield return typeof(UpsideDownChangedData);

            yield return typeof(InitMeasurementEventData);
            yield return typeof(SetMeasurementParametersEventData);
        }

        #endregion Construction

        /// <summary>
        /// Carries the id returned by the Subscribe call that produced this event, letting a client
        /// route events from one pulled array.
        /// </summary>
        [DataMember]
        public long SubscriptionHandle;
    }

    [DataContract]
    public class PowerInfoChangedData : EventData
    {
        #region Construction

        public PowerInfoChangedData(long subscriptionHandle, PowerInfoChangedArgs eventArgs)
        : base(subscriptionHandle)
        {
            PowerInfo = eventArgs.PowerInfo;
        }

        #endregion Construction

        [DataMember]
        public Alrinor.Scanning.Control.PowerInfo PowerInfo { get; private set; }

        /// <summary>
        /// A new args object is built on every read, from the PowerInfo copied in the constructor.
        /// </summary>
        public override EventArgs EventArgs
        {
            get
            {
                return new PowerInfoChangedArgs(PowerInfo);
            }
        }
    }
}
