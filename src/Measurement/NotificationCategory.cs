/*
 * Sorts notifications into four areas; General is the default zero value.
 */
namespace Alrinor.Scanning.Measurement
{
    public enum NotificationCategory
    {
        General,
        Measurement,
        Data,
        System
    }
}
