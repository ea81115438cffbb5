/*
 * Carries a scan control state change in two forms: ScanControlStateChangedArgs for raising the
 * event in process, and ScanControlStateChangedData as its DataContract form tied to a
 * subscription handle. CreateEventData turns the arguments into a data object, and the data's
 * EventArgs property builds fresh arguments from the stored State, so State is the only value
 * carried between the two.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using ScanControlState = Alrinor.Scanning.Control.ScanControlState;

namespace Alrinor.Scanning.Measurement
{
    public class ScanControlStateChangedArgs : PxxEventArgs
    {
        public readonly ScanControlState State;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ScanControlStateChangedArgs(ScanControlState state)
        {
            this.State = state;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EventData CreateEventData(long subscriptionHandle)
        {
            // Each call builds a new data object for the given subscription handle.
            return new ScanControlStateChangedData(subscriptionHandle, this);
        }
    }

    [DataContract]
    public class ScanControlStateChangedData : EventData
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ScanControlStateChangedData(long subscriptionHandle, ScanControlStateChangedArgs eventArgs) : base(subscriptionHandle)
        {
            State = eventArgs.State;
        }

        [DataMember]
        public ScanControlState State { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)]
             private set; }

        public override EventArgs EventArgs
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new ScanControlStateChangedArgs(State); }
        }
    }
}
