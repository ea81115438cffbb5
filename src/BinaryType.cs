namespace Alrinor.Scanning
{
    /// <summary>Type of binary data.</summary>
    public enum BinaryType
    {
        /// <summary>Unknown type.</summary>
        Unknown,

        /// <summary>C10 Raw Range.</summary>
        C10RangeRaw,

        /// <summary>C10 Range.</summary>
        C10Range,

        /// <summary>C10 Image.</summary>
        C10Image,

        /// <summary>Raw P20 Range.</summary>
        P20RangeRaw,

        /// <summary>P20 Range.</summary>
        P20Range,

        /// <summary>P20 Image.</summary>
        P20Image,

        /// <summary>P20 Image Compressed.</summary>
        P20ImageCompressed,

        /// <summary>P20 Range Original.</summary>
        P20RangeOri,

        /// <summary>P20 Profiler.</summary>
        P20Profiler,

        /// <summary>External Camera Image.</summary>
        ExtCamImage,

        /// <summary>P20 raw HDR image.</summary>
        P20ImageHdrRaw,

        /// <summary>P20 compressed HDR image.</summary>
        P20ImageHdrCompressed,

        /// <summary>Intensity data for lwpo.</summary>
        IntensityLwpo,

        /// <summary>Range data for lwpo.</summary>
        RangeLwpo,

        /// <summary>Validity data for lwpo.</summary>
        ValidityLwpo,

        /// <summary>Tag data.</summary>
        TagBlob,

        /// <summary>Thumbnail.</summary>
        Thumbnail,
    }
}
