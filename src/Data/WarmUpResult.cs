/*
 * Extends Result with one data-contract-serialized double holding the maximum El speed, alongside
 * the identifiers and begin time kept by the base class.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    [DataContract]
    public class WarmUpResult : Result
    {
        /// <summary>
        /// Backing field, zero until set, so a result that is never updated reports a speed of 0.
        /// </summary>
        private double maxElSpeed;

        /// <summary>
        /// Internal, so only code in this assembly can create results; the serial number defaults
        /// to empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal WarmUpResult(Guid resultId, Guid executionContext, Guid projectId, Guid setupId, 
            Guid activityId, DateTime begin, string scannerSerialNumber = "")
        : base(resultId, executionContext, projectId, setupId, activityId, begin, scannerSerialNumber)
        {
        }

        /// <summary>
        /// Maximum axis speed from start of operation 
        /// </summary>
        [DataMember]
        public double MaxElSpeed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            {
                return maxElSpeed;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                maxElSpeed = value;
            }
        }
    }
}
