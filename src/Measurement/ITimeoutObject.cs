/*
 * Callback contract for objects that must react when their session times out.
 */
namespace Alrinor.Scanning.Measurement
{
    public interface ITimeoutObject
    {
        void OnSessionTimeout();
    }
}
