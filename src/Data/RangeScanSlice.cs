/*
 * Holds one serializable slice of a range scan: the result it belongs to, its index, session and
 * pass, and its blob slice data, all set by the constructor.
 */
using Alrinor.Scanning.Data;
using System;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
	[DataContract]
	public class RangeScanSlice
	{
		public RangeScanSlice(Guid resultId, int index, int session, short pass, BlobSliceData blobSliceData)
		{
			ResultId = resultId;
			Index = index;
			Session = session;
			Pass = pass;
			BlobSliceData = blobSliceData;
		}


		[DataMember]
		public Guid ResultId { get; private set; }

		[DataMember]
		public int Index { get; private set; }

		[DataMember]
		public int Session { get; private set; }

		/// <summary>
		/// Unlike the three identifiers above, this and Pass can be reassigned from inside the same
		/// assembly.
		/// </summary>
		[DataMember]
		public BlobSliceData BlobSliceData { get; internal set; }

		[DataMember]
		public short Pass { get; internal set; }
	}
}
