/*
 * Holds an image scan result: pictures kept in a sorted list with int keys, plus compensator,
 * window and orientation values, all serialized as data-contract members. Pictures and NoOfFiles
 * both read from that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
	[DataContract( Name = "ImageScanResult" )]
	public class ImageScanResult : Result, IImageScanResult
	{
		[DataMember]
		internal SortedList<int, Picture> _Pictures = new SortedList<int, Picture>();

		public ImageScanResult
		(
			Guid resultId,
			Guid executionContext,
			Guid projectId,
			Guid setupId,
			Guid activityId,
			DateTime begin
		)
		: base(resultId, executionContext, projectId, setupId, activityId, begin, "")
		{
		}

		[DataMember]
		public bool CompensatorState { get; internal set; }

		[DataMember]
		public SensorWindow Window { get; internal set; }

		[DataMember]
		public bool UpsideDown { get; internal set; }

		public Picture[] Pictures
		{
			// Returns a new array of the values in ascending key order, so changing the array does
			// not change the list.
			get { return _Pictures.Values.ToArray(); }
		}

		public int NoOfFiles
		{
			get
			{
				return _Pictures.Count();
			}
		}

		public override string Type
		{
			get
			{
				return "Image";
			}
		}
	}
}
