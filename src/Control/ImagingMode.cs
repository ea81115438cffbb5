namespace Alrinor.Scanning.Control
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Image imaging mode.
    /// </summary>
    [DataContract]
    public enum ImagingMode
    {
        /// <summary>
        /// Normal imaging mode.
        /// </summary>
        [EnumMember]
        Normal,

        /// <summary>
        /// HDR imaging mode.
        /// </summary>
        [EnumMember]
        HDR,
    }
}
