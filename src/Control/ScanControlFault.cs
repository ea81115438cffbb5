/*
 * Serializable fault that keeps only a reason value from its two-member enum, so the reason
 * survives the data-contract round trip.
 */
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Control
{
	[DataContract(Name = "ScanControlFault")]
	public class ScanControlFault
	{
		public enum Reason { AzSpeedTooLow, ElSpeedTooLow };

		public ScanControlFault (Reason reason, string message)
		{
			this.ProblemReason = reason;
		}
		
		// Needs set which is used by serialization
		[DataMember]
		public Reason ProblemReason { get; private set; }
	}
}
