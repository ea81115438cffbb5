using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Collections.Generic;
namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Result of a camera orientation recalculation
    /// </summary>
    [DataContract]
    public class ExtCamFieldOrientReCalculationResult : Result
    {
        /// <summary>
        /// Initializes the result
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ExtCamFieldOrientReCalculationResult(Guid resultId, Guid executionContext,
            Guid projectId, Guid setupId, Guid activityId, DateTime begin,
            string scannerSerialNumber = "")
       : base(resultId, executionContext, projectId, setupId, activityId, begin, scannerSerialNumber)
        {
        }
        /// <summary>
        /// Orientation
        /// </summary>
        [DataMember]
        public VCamera Orientation { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Matches
        /// </summary>
        [DataMember]
        public IEnumerable<ExtCameraOrientFitMatch> Matches
        { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }
    }
}
