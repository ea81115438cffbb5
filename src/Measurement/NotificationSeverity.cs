/*
 * Orders severity from Info at 0 up to FatalError at 3.
 */
namespace Alrinor.Scanning.Measurement
{
    public enum NotificationSeverity
    {
        Info,
        Warning,
        Error,
        FatalError
    }
}
