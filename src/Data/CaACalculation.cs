/*
 * Describes one calculation step as a serializable activity. The scan results of up to two
 * stations, the setup found for station two and two check flags are carried as data members.
 * ToString renders them for tracing through the private TraceTargetResults helper, and Accept
 * routes the activity to a visitor.
 */
namespace Alrinor.Scanning.Data
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.Text;
    using Alrinor.Scanning.Measurement;

    /// <summary>
    /// Activity that calculates kinematic parmeters.
    /// </summary>
    [DataContract]
    public class CaACalculation : Activity
    {
        /// <summary>
        /// Initializes a new instance of the Alrinor.Scanning.Data.CaACalculation class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CaACalculation()
            : base(Guid.NewGuid())
        {
        }

        /// <summary>
        /// Targets scan results: outer list: station, inner list: targets per station
        /// </summary>
        [DataMember]
        public IList<IList<CaATargetScanResult>> Targets { [MethodImpl(MethodImplOptions.NoInlining)] get; 
            [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [DataMember]
        public CaACalculateSetupResult StationTwoSetup { [MethodImpl(MethodImplOptions.NoInlining)] get; 
            [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [DataMember]
        public bool IntermediateCheckSucceeded { [MethodImpl(MethodImplOptions.NoInlining)] get; 
            [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [DataMember]
        public bool OverallCheckSucceeded { [MethodImpl(MethodImplOptions.NoInlining)] get; 
            [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Targets is read directly, so it must be set before tracing; a null list makes
            // TraceTargetResults throw on Count.
            return string.Format("CaACalculationActivity: StationTwoSetup: {0}, " + 
                                 "IntermediateCheckSucceeded: {1}, OverallCheckSucceeded: {2}\n TargetResults for Calculation: {3}",
                                 StationTwoSetup, 
                                 IntermediateCheckSucceeded,
                                 OverallCheckSucceeded,
                                 TraceTargetResults(Targets));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string TraceTargetResults(IList<IList<CaATargetScanResult>> targets)
        {
            // Missing stations become empty lists, so zero or one station lists still trace, and
            // lists past index 1 are never printed. With two lists of 3 and 2 results, the output
            // is a blank line followed by five entry lines.
            var stationOne = targets.Count > 0 ? targets[0] : new List<CaATargetScanResult>();
            var stationTwo = targets.Count > 1 ? targets[1] : new List<CaATargetScanResult>();

            var strBuilder = new StringBuilder();
            strBuilder.AppendLine();
            foreach (var caATargetScanResult in stationOne)
            {
                // All station-one entries come before all station-two entries, and each line is
                // tagged with the station name from CaAHelper and ends in a bare newline.
                strBuilder.AppendFormat(" - {0}: {1}\n", CaAHelper.CaaStation1Name, caATargetScanResult);
            }

            foreach (var caATargetScanResult in stationTwo)
            {
                strBuilder.AppendFormat(" - {0}: {1}\n", CaAHelper.CaaStation2Name, caATargetScanResult);
            }

           return strBuilder.ToString();
        }

        /// <summary>
        /// Accept <see cref="IActivityVisitor"/>.
        /// </summary>
        /// <param name="visitor"><see cref="IActivityVisitor"/> to accept.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Accept(IActivityVisitor visitor)
        {
            // Double dispatch: the compile-time type of this picks the visitor's Visit overload
            // for CaACalculation.
            visitor.Visit(this);
        }
    }
}
