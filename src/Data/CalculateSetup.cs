/*
 * Serializable activity that describes a setup calculation: its method, the backsight definitions,
 * an optional user orientation and any prior target scans. Visitors dispatch on it through Accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning.Data {
	[DataContract]
	public class CalculateSetup : Activity {
		public CalculateSetup(SetupMethod method, IEnumerable<BacksightDefinition> backSightDefinitions,
			double userDefinedOrientation = 0)
			: this(Guid.NewGuid(), method, backSightDefinitions, userDefinedOrientation) {
		}

		internal CalculateSetup(Guid id, SetupMethod method, IEnumerable<BacksightDefinition> backSightDefinitions,
			double userDefinedOrientation = 0)
			: base(id) {
			Method = method;
			// The sequence is copied into an array once, so a lazy enumerable is not evaluated
			// again later. A null sequence throws at this point.
			BacksightDefinitions = backSightDefinitions.ToArray();
			UserDefinedOrientation = userDefinedOrientation;
			// Starts as an empty array, not null, until scans are assigned.
			PreTargetScan = new TargetScanResult[0];
		}

		[DataMember]
		public SetupMethod Method { get; private set; }

		[DataMember]
		public BacksightDefinition[] BacksightDefinitions { get; set; }

		[DataMember]
		public double UserDefinedOrientation { get; private set; }

		[DataMember]
		public TargetScanResult[] PreTargetScan { get; set; }

		public override void Accept(IActivityVisitor visitor) {
			visitor.Visit(this);
		}
	}
}
