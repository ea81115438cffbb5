namespace Alrinor.Scanning
{
    /// <summary>Identifier for type of power source.</summary>
    public enum PowerSourceType
    {
        /// <summary>Battery.</summary>
        Battery,

        /// <summary>External constant source.</summary>
        ConstSource
    }
}
