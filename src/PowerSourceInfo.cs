/*
 * Holds a serializable snapshot of one power source's status: its type, availability, readiness,
 * activity, remaining capacity and runtime, and a cold flag. Every setter is private, so all
 * values are fixed by the constructor, and Equals compares two snapshots field by field.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning
{
	[DataContract]
	public class PowerSourceInfo
	{
		/// <summary>
		/// Arguments are stored without checks, so negative capacity or runtime values are kept as
		/// given.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public PowerSourceInfo(PowerSourceType type, Boolean available, Boolean readyToUse, Boolean active, Int32 remainingCapacity, int remainingRuntime, Boolean cold)
		{
			Type = type;
			Available = available;
			ReadyToUse = readyToUse;
			Active = active;
			RemainingCapacity = remainingCapacity;
			RemainingRunTime = remainingRuntime;
			Cold = cold;
		}

		[DataMember]
		public PowerSourceType Type
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		[DataMember]
		public Boolean Available
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		[DataMember]
		public Boolean ReadyToUse
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		[DataMember]
		public Boolean Active
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		[DataMember]
		public Int32 RemainingCapacity
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		[DataMember]
		public Int32 RemainingRunTime
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		[DataMember]
		public Boolean Cold
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		/// <summary>
		/// This overload neither overrides Object.Equals nor GetHashCode, so collections and calls
		/// through object still use reference equality.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Equals(PowerSourceInfo other)
		{
			// A null argument is never equal.
			if (other == null)
			{
				return false;
			}
			return this.Type == other.Type &&
				   this.Available == other.Available &&
				   this.Active == other.Active &&
				   this.RemainingCapacity == other.RemainingCapacity &&
				   this.RemainingRunTime == other.RemainingRunTime &&
				   this.ReadyToUse == other.ReadyToUse &&
				   this.Cold == other.Cold;
		}
	}
}
