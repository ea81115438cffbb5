namespace Alrinor.Scanning.Control
{
    /// <summary>Optimized GeoCom mode.</summary>
    public enum OptimizedGeoComMode
    {
        /// <summary>Turn optimized GeoCom off.</summary>
        Off = 0,

        /// <summary>Turn optimized GeoCom on.</summary>
        On = 1,

        /// <summary>Always turn optimized GeoCom on.</summary>
        AlwaysOn = 2,
    }
}
