/*
 * Carries a notification's code, category and severity as data-contract members tied to a
 * subscription handle, and rebuilds a Notification from them on demand.
 */
using System;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Measurement
{
    #region events


    [DataContract]
    public class NotificationData : EventData
    {
        /// <summary>
        /// Copies the three values out of notification, so a null notification throws
        /// NullReferenceException.
        /// </summary>
        public NotificationData(long subscriptionHandle, Notification notification) : base(subscriptionHandle)
        {
            this.Code = notification.Code;
            this.Category = notification.Category;
            this.Severity = notification.Severity;
        }

        /// <summary>
        /// Each get builds a new Notification instance from the three stored values.
        /// </summary>
        public override EventArgs EventArgs
        {
            get { return new Notification(this.Code, this.Category, this.Severity); }
        }

        [DataMember]
        public NotificationCode Code { get; private set; }

        [DataMember]
        public NotificationCategory Category { get; private set; }

        [DataMember]
        public NotificationSeverity Severity { get; private set; }
    }

    #endregion
}
