/*
 * Serializable backsight record: its point, original coordinate, linked target scan activity, and
 * whether it enters the setup calculation.
 */
using System;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data {
	[DataContract]
	public class BacksightDefinition {
		[DataMember]
		public Point BacksightPoint { get; set; }

		[DataMember]
		public Coordinate OrgCoordinate { get; set; }

		[DataMember]
		public Guid TargetScanActivityId { get; set; }

		[DataMember]
		public bool UseForCalculation { get; set; }
	}
}
