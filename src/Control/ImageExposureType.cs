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

        /// <summary>
        /// Fixed exposure type: the given exposure time is used as is.
        /// </summary>
        [EnumMember]
        Fixed,

        /// <summary>
        /// Semi-automatic exposure type: a setting built from a non-zero exposure time.
        /// </summary>
        [EnumMember]
        SemiAuto,
    }
}
