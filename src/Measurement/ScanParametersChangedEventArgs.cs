/*
 * Carries a single flag for a scan parameter change as event arguments and converts it to and from
 * a serializable event data record. CreateEventData wraps the arguments with a subscription
 * handle, and the data's EventArgs property rebuilds the arguments from the stored flag.
 */
using System.Runtime.Serialization;
using System;

namespace Alrinor.Scanning.Measurement
{
	public class ScanParametersChangedEventArgs : PxxEventArgs
	{
		public bool Field360ScanParameterChanged;

		public ScanParametersChangedEventArgs(bool field360ScanParameterChanged)
		{
			Field360ScanParameterChanged = field360ScanParameterChanged;
		}


		public override EventData CreateEventData(long subscriptionHandle)
		{
			return new ScanParametersChangedData(subscriptionHandle, this);
		}
	}

	[DataContract]
	public class ScanParametersChangedData : EventData
	{
		public ScanParametersChangedData(long subscriptionHandle, ScanParametersChangedEventArgs eventArgs)
			: base(subscriptionHandle)
		{
			// The flag is stored under a different name here, so the serialized member is
			// StandardScanSettingChanged.
			StandardScanSettingChanged = eventArgs.Field360ScanParameterChanged;
		}


		public override EventArgs EventArgs
		{
			// Each read builds a new arguments object, so callers never share one instance.
			get { return new ScanParametersChangedEventArgs(StandardScanSettingChanged); }
		}


		[DataMember]
		public bool StandardScanSettingChanged { get; private set; }
	}
}
