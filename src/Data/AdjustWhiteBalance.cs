/*
 * Declares a data-contract activity that passes a newly generated Guid to its Activity base and
 * hands itself to a visitor.
 */
using Alrinor.Scanning.Measurement;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
	[DataContract]
	public class AdjustWhiteBalance : Activity
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public AdjustWhiteBalance():base(System.Guid.NewGuid())
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Accept(IActivityVisitor visitor)
		{
			// Passing this with static type AdjustWhiteBalance lets overload resolution pick the
			// visitor method for this activity.
			visitor.Visit(this);
		}
	}
}
