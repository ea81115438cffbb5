/*
 * Declares the result type for the white-balance activity; it adds no members and only forwards
 * its identifying Guids and start time to Result.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
	// result of activity AdjustWhiteBalance

	[DataContract]
	public class AdjustWhiteBalanceResult : Result
	{
		/// <summary>
		/// Internal, so these results are created only inside this assembly; the scanner serial
		/// number falls back to Result's empty-string default.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal AdjustWhiteBalanceResult(Guid resultId, Guid executionContext, Guid projectId, Guid setupId, Guid activityId, DateTime begin)
			: base(resultId, executionContext, projectId, setupId, activityId, begin)
		{
		}
	}
}
