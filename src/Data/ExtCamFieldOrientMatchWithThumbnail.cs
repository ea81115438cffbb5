using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Correspondence data for camera orientation fit with thumbnail,
    /// containing everything to calculate and
    /// evaluate a camera orientation.
    /// </summary>
    [DataContract]
    public class ExtCamFieldOrientMatchWithThumbnail : ExtCameraOrientFitMatch
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="targetIndex">Target number</param>
        /// <param name="fisheyeImageIndex">Image number</param>
        /// <param name="targetFit">Fit to image</param>
        /// <param name="pix">Ideal target position (normalized) on image</param>
        /// <param name="uKin">Ideal target position (image coordinate) in kinematic system</param>
        /// <param name="qImg">Target position line (normalized) in image</param>
        /// <param name="confidence">Confidence</param>
        /// <param name="weight">Total weight</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExtCamFieldOrientMatchWithThumbnail(int targetIndex, int fisheyeImageIndex,
                    TargetFit targetFit, float[] pix, float[] uKin, float[] qImg,
                    float confidence, float weight)
            : base(targetIndex, fisheyeImageIndex, targetFit, pix, uKin, qImg,
                   confidence, weight)
        {
        }
        /// <summary>
        /// Takes the thumbnail from one object and every other member from a second one, so the two
        /// may describe different matches. Both must be non-null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExtCamFieldOrientMatchWithThumbnail(ExtCamFieldOrientMatchWithThumbnail thum, ExtCameraOrientFitMatch baseData)
            : base(baseData)
        {
            // The byte array is shared with the source, not copied.
            this.Thumbnail = thum.Thumbnail;
        }

        /// <summary>
        /// Thumbnail of the fisheye image, cropped at this taregt
        /// </summary>
        [DataMember]
        public Byte[] Thumbnail { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

    }
}
