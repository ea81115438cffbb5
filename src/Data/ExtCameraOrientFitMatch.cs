using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Correspondence data for camera orientation fit, containing everything to calculate and
    /// evaluate a camera orientation.
    /// </summary>
    [DataContract]
    public class ExtCameraOrientFitMatch
	{
		/// <summary>
		/// Copy constructor that copies every member reference by reference, so the copy shares the
		/// Pix, UKin and QImg arrays and the fit error object with the source.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ExtCameraOrientFitMatch(ExtCameraOrientFitMatch c)
		{
			// A null source throws NullReferenceException here.
			TargetIndex = c.TargetIndex;
			FisheyeImageIndex = c.FisheyeImageIndex;
			TargetFit = c.TargetFit;
			Pix = c.Pix;
			UKin = c.UKin;
			QImg = c.QImg;
			Confidence = c.Confidence;
			Weight = c.Weight;
            // A null FitError on the source leaves the copy's FitError at its default of null, so
            // the result matches a plain assignment.
            if (c.FitError !=null)
            FitError = c.FitError;
		}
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
		public ExtCameraOrientFitMatch(int targetIndex, int fisheyeImageIndex,
			TargetFit targetFit, float[] pix, float[] uKin, float[] qImg,
			float confidence, float weight)
		{
			// The arrays are stored as passed, so later changes by the caller show through this
			// match.
			TargetIndex = targetIndex;
			FisheyeImageIndex = fisheyeImageIndex;
			TargetFit = targetFit;
			Pix = pix;
			UKin = uKin;
			QImg = qImg;
			Confidence = confidence;
			Weight = weight;
		}

        
        /// <summary>
        /// Target number. Is a unique ID within a document.
        /// </summary>
        [DataMember]
		public int TargetIndex { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// Image number. Is a unique ID within a document.
        /// </summary>
        [DataMember]
		public int FisheyeImageIndex { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// Fit to image
        /// </summary>
        [DataMember]
		public TargetFit TargetFit { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

		/// <summary>
		/// Ideal target position (normalized) on image
		/// </summary>
		[DataMember]
		public float[] Pix { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

		/// <summary>
		/// Ideal target position (image coordinate) in kinematic system
		/// </summary>
        [DataMember]
        public float[] UKin { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

		/// <summary>
		/// Target position line (normalized) in image
		/// </summary>
        [DataMember]
        public float[] QImg { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
		
        /// <summary>
		/// Confidence
		/// </summary>
        [DataMember]
        public float Confidence { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

		/// <summary>
		/// Total weight
		/// </summary>
        [DataMember]
        public float Weight { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
        /// <summary>
        /// Fit Error for this match
        /// </summary>
        [DataMember]
        public ExtCameraOrientFitError FitError { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
        /// <summary>
		///  Determines whether the specified System.Object is equal to the current System.Object.
 		///  Two matches are equal if they are based on the same target number and image number
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Equals(object obj)
		{
			// Equality uses only the target and image numbers, so two matches with different fits,
			// weights or errors compare equal.
			if (obj == null)
				return false;

			var other = obj as ExtCameraOrientFitMatch;
			if (other == null)
				return false;

			// Keep this key in line with GetHashCode, since hashed collections hold one match per
			// target and image pair.
			return TargetIndex == other.TargetIndex && FisheyeImageIndex == other.FisheyeImageIndex;
        }

        /// <summary>
		/// Hash code for the match
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public override int GetHashCode()
		{
			// Combines both indices into one int, e.g. target 3 and image 5 give 3 * 65536 + 5 =
			// 196613. Image numbers of 65536 and above or large target numbers overlap or
			// overflow, which only adds collisions and never breaks equality.
			return ((TargetIndex << 16) + FisheyeImageIndex).GetHashCode();
		}
    }
}
