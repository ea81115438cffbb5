using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Alrinor.Scanning.Data;
using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Activity to perform to calibrate the tilt of a Scanner/Tracker
    /// </summary>
    [DataContract]
    public class CaATiltCalibration : Activity
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CaATiltCalibration"/> class.
        /// </summary>
        public CaATiltCalibration()
            : base(Guid.NewGuid())
        {
        }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IActivityVisitor visitor)
        {
            // Double dispatch: this calls the visitor's Visit overload for this exact type.
            visitor.Visit(this);
        }
    }

    /// <summary>
    /// Class CaATiltCalibrationResult
    /// </summary>
    /// <remarks>This class adds member only. At this moment we do not care about it being exactly paralell to AppData's TiltCalibrationResult class</remarks>
    [DataContract]
    public class CaATiltCalibrationResult : Result
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CaATiltCalibrationResult"/> class.
        /// </summary>
        /// <param name="activityId">The activity id that generated this result</param>
        /// <param name="begin">Time the task started</param>
        public CaATiltCalibrationResult(Guid activityId, DateTime begin) : base(Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, activityId, begin, "")
        {
        }

        /// <summary>
        /// Gets / sets calibratedTiltParameters
        /// </summary>
        [DataMember]
        public Dictionary<CaAKinematicParameter.ParameterType, CaAKinematicParameterWithQuality> CalibratedTiltParameters { get; set; }
    }
}
