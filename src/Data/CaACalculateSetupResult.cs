/*
 * Builds a calculate-setup result, either by copying another CalculateSetupResult or from a setup
 * and the scan results of its backsight targets. The copying constructor reads the source's
 * Setup.ProjectId before its body runs, so the source's Setup must not be null. The other
 * constructor takes the project and setup ids from the given setup. It turns each target scan
 * result into a Backsight anchored at the station point's current coordinate.
 */
namespace Alrinor.Scanning.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.Runtime.CompilerServices;

    /// <summary>Defines result of <see cref="ICalculateSetup"/>.</summary>
    /// <remarks>Corresponds to PI_ACalculateSetupResultV1. Url/PV: ".../CalculateSetupResult-V1". Serialized by <see cref="BlobSlices"/>.
    /// @snippet DataContracts.cs DataContractCalculateSetupResultV1 </remarks>
    [DataContract]
    public class CaACalculateSetupResult : Alrinor.Scanning.Data.CalculateSetupResult
    {
        /// <remarks/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CaACalculateSetupResult(CalculateSetupResult calculationResult)
            : base (calculationResult.Id, calculationResult.ExecutionContext, calculationResult.Setup.ProjectId, calculationResult.SetupId, calculationResult.ActivityId, calculationResult.Begin)
        {
            // The base constructor receives only ids, context and begin time, so Setup, Backsights
            // and State are copied here.
            this.Setup = calculationResult.Setup;
            this.Backsights = calculationResult.Backsights;
            this.State = calculationResult.State;
        }

        /// <remarks/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CaACalculateSetupResult(Guid resultId, Guid executionContext, Setup setup, Guid activityId, DateTime begin, IEnumerable<Alrinor.Scanning.Data.TargetScanResult> backSightScanResult)
            : base(resultId, executionContext, setup.ProjectId, setup.Id, activityId, begin)
        {
            this.Setup = setup;
            // A null scan list is treated as empty, so Backsights ends up as an empty array and
            // not null.
            if (backSightScanResult == null)
            {
                backSightScanResult = new List<TargetScanResult>();
            }

            IList<Backsight> backSights = new List<Backsight>();
            foreach (TargetScanResult scanResult in backSightScanResult)
            {
                // The scan's Center is passed in two argument positions, with the fixed values
                // true and 0.0.
                var backsight = new Backsight(setup.StationPoint.CurrentCoordinate,
                                              scanResult, scanResult.Center, true, scanResult.Center, 0.0);
                backSights.Add(backsight);
            }
            // The array keeps the order in which the scan results were enumerated.
            this.Backsights = backSights.ToArray();
        }
    }
}
