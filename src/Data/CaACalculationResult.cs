namespace Alrinor.Scanning.Data
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.Text;

    /// <summary>
    /// Result of the <see cref="CaACalculation"/>.
    /// </summary>
    [DataContract]
    public class CaACalculationResult : Result
    {
        /// <summary>
        /// Initializes a new instance of the Alrinor.Scanning.Data.CaACalculationResult class.
        /// </summary>
        /// <param name="activityId">Parent activity id.</param>
        /// <param name="begin">Timestamp for the beginning of the result.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CaACalculationResult(Guid activityId, DateTime begin) : 
            base(Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, activityId, begin, string.Empty)
        {
        }
        
        /// <summary>
        /// Gets or sets all kinematic parameters that were calculated in the CaACalculationActivity.
        /// </summary>
        [DataMember]
        public Dictionary<CaAKinematicParameter.ParameterType, CaAKinematicParameterWithQuality> 
            CalculatedAngularParameters { [MethodImpl(MethodImplOptions.NoInlining)] get; 
            // Keyed by parameter type, so each kinematic parameter appears at most once.
            [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets a value indicating whether the evaluation quality failed or not.
        /// </summary>
        [DataMember]
        public bool CheckEvaluationQualityFailed { [MethodImpl(MethodImplOptions.NoInlining)] get; 
            [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets a value indicating whether a significant change has been detected for one or more 
        /// kinematic parameter.
        /// </summary>
        [DataMember]
        public bool SignificantParameterChangeDetected { [MethodImpl(MethodImplOptions.NoInlining)] get; 
            [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Written to the report and ToString only; nothing shown here checks its value.
        /// </summary>
        [DataMember]
        public double Sigma0 { [MethodImpl(MethodImplOptions.NoInlining)] get; 
            [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Not initialised by the constructor, so it is null until set.
        /// </summary>
        [DataMember]
        public double[] CalculatedStation2Setup { [MethodImpl(MethodImplOptions.NoInlining)] get; 
            [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Not initialised by the constructor, so it is null until set.
        /// </summary>
        [DataMember]
        public double[] Residuals { [MethodImpl(MethodImplOptions.NoInlining)] get; 
            [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [DataMember]
        public double LenIdx { [MethodImpl(MethodImplOptions.NoInlining)] get; 
            [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [DataMember]
        public double CroIdx { [MethodImpl(MethodImplOptions.NoInlining)] get; 
            [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [DataMember] 
        public double OverallSystemTemperature
            { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Not initialised by the constructor, so it is null until set.
        /// </summary>
        [DataMember]
        public List<CaARecalcTargetCenter> TargetCentersAfterCaA
        { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            var strBuilder = new StringBuilder();
            strBuilder.AppendLine();
            // The "CalculatedAngularParameters:" label is followed by the Sigma0 line before the
            // parameters themselves are listed.
            strBuilder.AppendFormat("CaACalculationResult: CheckEvaluationQualityFailed:{0}, " +
                                    "SignificantParameterChangeDetected:{1}, \n" +
                                    "CalculatedAngularParameters: ",
                CheckEvaluationQualityFailed,
                SignificantParameterChangeDetected);
            strBuilder.AppendFormat("Sigma0 = {0}  \n", Sigma0);

            // Throws if CalculatedAngularParameters was never set. Only the values are printed, so
            // each value's own ToString must identify its parameter.
            foreach (var calculatedAngularParameter in CalculatedAngularParameters)
            {
                // Dictionary order is unspecified, so the listed order can vary between runs.
                strBuilder.AppendFormat(" - [{0}]\n", calculatedAngularParameter.Value);
            }

            return strBuilder.ToString();
        }
    }
}
