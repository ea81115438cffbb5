/*
 * Bundles the record of one calculation run: system info, its time, the kinematic parameters
 * before and after, the per-station target results, the calculation result and whether the
 * parameters were saved. All of these are fixed at construction and serialized as a data contract.
 */
namespace Alrinor.Scanning.Data
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using Alrinor.Scanning.Control;

    [DataContract]
    public class CaACollection
    {
        /// <summary>
        /// A const is copied into each referencing assembly at compile time, so a change here
        /// reaches callers only when they are rebuilt.
        /// </summary>
        public const string CnAreportFileName = "CnA.report.aes";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CaACollection(SystemInfo systemInfo, DateTime caATime, List<CaAKinematicParameter> parametersBefore, 
            List<CaAKinematicParameter> parametersAfter, IList<IList<CaATargetScanResult>> stationTargetResult, 
            CaACalculationResult calculationResult, bool parametersSaved)
        {
            // References are stored as passed, without copying or null checks, so later changes to
            // the passed lists show up in this collection.
            this.SystemInfo = systemInfo;
            this.CaATime = caATime;
            this.ParametersBefore = parametersBefore;
            this.ParametersAfter = parametersAfter;
            this.StationTargetResult = stationTargetResult;
            this.CalculationResult = calculationResult;
            this.ParametersSaved = parametersSaved;
        }

        /// <summary>
        /// Private setters keep the values fixed after construction while still letting the data
        /// contract serializer fill them when reading.
        /// </summary>
        [DataMember]
        public SystemInfo SystemInfo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public DateTime CaATime { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public List<CaAKinematicParameter> ParametersBefore { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public List<CaAKinematicParameter> ParametersAfter { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public IList<IList<CaATargetScanResult>> StationTargetResult { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public CaACalculationResult CalculationResult { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public bool ParametersSaved { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    }
}
