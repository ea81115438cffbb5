namespace Alrinor.Scanning.Control
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Image exposure type.
    /// </summary>
    [DataContract]
    public enum ImageExposureType
    {
        /// <summary>
        /// Manual exposure type.
        /// </summary>
        [EnumMember]
        Manual,

        /// <summary>
        /// Automatic exposure type.
        /// </summary>
        [EnumMember]
        Auto,
    }
}
