using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Fit error of a single target — image correspondence of a camera orientation.
    /// </summary>
    [DataContract]
    public class ExtCameraOrientFitError
    {
 
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="targetIndex">Target number</param>
        /// <param name="fisheyeImageIndex">Image number</param>
        /// <param name="errorX">Error in x</param>
        /// <param name="errorY">Error in y</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExtCameraOrientFitError(int targetIndex, int fisheyeImageIndex, double errorX, double errorY)
        {
			// The indices tie this error to the match with the same target and image numbers.
			TargetIndex = targetIndex;
			FisheyeImageIndex = fisheyeImageIndex;
			ErrorX = errorX;
			ErrorY = errorY;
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
		/// Error in x
		/// </summary>
		[DataMember]
        public double ErrorX { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

		/// <summary>
		/// Error in y
		/// </summary>
		[DataMember]
        public double ErrorY { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        ///  Error for this match, Euclid
        /// </summary>
        public double Error { [MethodImpl(MethodImplOptions.NoInlining)]get
            {
                // Length of the residual vector, e.g. ErrorX 3 and ErrorY 4 give 5. It has no
                // DataMember, so it is recomputed on each side from the two components.
                return Math.Sqrt(ErrorX * ErrorX + ErrorY * ErrorY);
            }
        }
    }
}
