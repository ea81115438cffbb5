namespace Alrinor.Scanning
{
    /// <summary>Coordinate origin.</summary>
    public enum DataOrigin
    {
        /// <summary>Use spherical coordinates.</summary>
        Polar,

        /// <summary>Use carthesian coordinates.</summary>
        Carthesian,
    }
}
