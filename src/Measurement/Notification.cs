/*
 * Event arguments carrying a notification's code, category and severity, fixed at construction;
 * CreateEventData wraps them in a NotificationData tied to the given subscription handle.
 */
namespace Alrinor.Scanning.Measurement
{
	public class Notification : PxxEventArgs
	{
		public Notification(NotificationCode code, NotificationCategory category, NotificationSeverity severity)
		{
			Code = code;
			Category = category;
			Severity = severity;
		}

		public NotificationCode Code { get; private set; }
		public NotificationCategory Category { get; private set; }
		public NotificationSeverity Severity { get; private set; }
		
		public override EventData CreateEventData(long subscriptionHandle)
		{
			return new NotificationData(subscriptionHandle, this);
		}
	}
}
