namespace Alrinor.Scanning.Data
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// Result from the CaAService.SetCorrectionParameter method.
    /// </summary>
    [DataContract]
    public class CaASetCorrectionParameterResult : Result
    {
        /// <summary>
        /// Initializes a new instance of the CaASetCorrectionParameterResult class.
        /// </summary>
        /// <param name="activityId">The id under which this result is traced.</param>
        /// <param name="begin">The begin time of this result trace.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CaASetCorrectionParameterResult(Guid activityId, DateTime begin)
            : base(Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, activityId, begin, "")
        {
        }
    }
}
