namespace Alrinor.Scanning.Control
{
    /// <summary>Wake up switch values.</summary>
    public enum WakeUpSwitch
    {
        /// <summary>Wake up mode is off.</summary>
        Off = 0,

        /// <summary>Wake up mode is on.</summary>
        On = 1,

        /// <summary>Wake up mode is always on.</summary>
        AlwaysOn = 2,
    }
}
