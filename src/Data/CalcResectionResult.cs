/*
 * Data contract for a resection outcome: one computed coordinate plus three rotation angles,
 * Kappa, Omega and Phi.
 */
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data {
	[DataContract]
	public class CalcResectionResult {
		[DataMember]
		public Coordinate Coordinate { get; set; }

		[DataMember]
		public double Kappa { get; set; }

		[DataMember]
		public double Omega { get; set; }

		[DataMember]
		public double Phi { get; set; }
	}
}
