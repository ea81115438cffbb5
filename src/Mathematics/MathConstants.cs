namespace Alrinor.Scanning.Mathematics
{
    /// <summary>Constants of the scan geometry.</summary>
    public static class MathConstants
    {
        /// <summary>The range, in meter, of a point without return.</summary>
        public const float NullReminderInMeter = 0f;
    }
}
