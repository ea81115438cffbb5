/*
 * Defines the serializable base record for activity results, holding identifiers fixed at
 * construction, timing, error text, state and size. The constructor fills the Guids and begin
 * time, sets State to None and stores an optional scanner serial number; every other property
 * keeps its default until set later. Most setters are private or internal, so only this assembly
 * changes End, Error, Freezed and the environmental correction, while Name, State and TotalSize
 * stay publicly writable.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
	/// <summary>
	/// The data contract serializer needs these KnownType entries to round-trip a subclass held in
	/// a Result-typed member; an unlisted result subclass cannot be serialized that way.
	/// </summary>
	[KnownType(typeof(RangeScanResult))]
	[KnownType(typeof(ImageScanResult))]
	[KnownType(typeof(ImageScanExtCamResult))]
	[KnownType(typeof(TargetScanResult))]
	[KnownType(typeof(CaATargetScanResult))]
	[KnownType(typeof(CaASetCorrectionParameterResult))]
	[KnownType(typeof(CaATiltCalibrationResult))]
	[KnownType(typeof(ExtCamFieldOrientCalculationResult))]
	[KnownType(typeof(ExtCamFieldOrientReCalculationResult))]
	[KnownType(typeof(CalculateSetupResult))]
	[KnownType(typeof(MeasureDistanceResult))]
	[KnownType(typeof(AdjustWhiteBalanceResult))]
	[KnownType(typeof(ScanResult))]
	[KnownType(typeof(WarmUpResult))]
	[KnownType(typeof(CaACalculationResult))]
	[DataContract]
	public class Result : IResult, IResultRel16
	{
		/// <summary>
		/// A caller that omits scannerSerialNumber gets an empty string rather than null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal Result(Guid resultId, Guid executionContext, Guid projectId, Guid setupId, Guid activityId, DateTime begin, string scannerSerialNumber = "")
		{
			Id = resultId;
			ExecutionContext = executionContext;
			ProjectId = projectId;
			SetupId = setupId;
			ActivityId = activityId;
			Begin = begin;
			// Every new result starts in ResultState.None; later progress goes through the public
			// State setter.
			State = ResultState.None;
            ScannerSerialNo = scannerSerialNumber;
		}


		[DataMember]
		public Guid Id
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		[DataMember]
		public Guid ExecutionContext
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}
		[DataMember]
		public string ScannerSerialNo
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		[DataMember]
		public Guid ActivityId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		[DataMember]
		public Guid SetupId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		[DataMember]
		public Guid ProjectId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set;
		}

		[DataMember]
		public DateTime Begin
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			
			// Unlike the identifiers, Begin can be reassigned inside the assembly after
			// construction.
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal set;
		}

		[DataMember]
		public string Name
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;

			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[DataMember]
		public string Error
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get; 

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal set;
		}

		[DataMember]
		public virtual ResultState State
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;

			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		/// <summary>
		/// The constructor leaves End unset, so it holds default(DateTime) until assigned
		/// internally.
		/// </summary>
		[DataMember]
		public DateTime End
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get; 

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal set;
		}

		/// <summary>
		/// Not a DataMember, so it is not serialized; the base reports "other" and a subclass may
		/// override it.
		/// </summary>
		public virtual string Type
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return "other";
			}
		}

		[DataMember]
		public long TotalSize
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;

			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[DataMember]
		public bool Freezed
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal set;
		}

		[DataMember]
		public EnvironmentalCorrection EnvironmentalCorrection
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal set;	
		}
	}
}
