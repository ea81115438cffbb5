// Stand-in for the scanner's event sources (scan control and measurement control run on the
// device): a plain object implementing IScanControlEvents and IMeasurementControlEvents that
// raises the event matching the args it is told to raise.
using System;
using Alrinor.Scanning.BackendAdapter;
using Alrinor.Scanning.Control;
using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning.Stubs
{
    public class ScannerEventSource : IScanControlEvents, IMeasurementControlEvents
    {
        public event EventHandler<ProgressEventArgs> ProgressChangedEvent;
        public event EventHandler<Notification> NotificationEvent;
        public event EventHandler<ActivePowerSourceChangedArgs> ActivePowerSourceChanged;
        public event EventHandler<ScanParametersChangedEventArgs> ScanParametersChangedEvent;
        public event EventHandler<ScanControlStateChangedArgs> ScanControlStateChanged;
        public event EventHandler<PowerInfoChangedArgs> PowerInfoChanged;
        public event EventHandler<DiskInfoChangedEventArgs> DiskInfoChanged;
        public event EventHandler<WakeUpInfoChangedEventArgs> WakeUpInfoChanged;
        public event EventHandler<UpsideDownEventArgs> UpsideDownChanged;
        public event EventHandler<InitMeasurementEventArgs> InitMeasurementEvent;
        public event EventHandler<SetMeasurementParametersEventArgs> SetMeasurementParametersEvent;

        /// <summary>
        /// Raises the event whose args type matches, on the calling thread.
        /// </summary>
        public void Raise(PxxEventArgs args)
        {
            switch (args)
            {
                case ProgressEventArgs a: ProgressChangedEvent?.Invoke(this, a); break;
                case Notification a: NotificationEvent?.Invoke(this, a); break;
                case ActivePowerSourceChangedArgs a: ActivePowerSourceChanged?.Invoke(this, a); break;
                case ScanParametersChangedEventArgs a: ScanParametersChangedEvent?.Invoke(this, a); break;
                case ScanControlStateChangedArgs a: ScanControlStateChanged?.Invoke(this, a); break;
                case PowerInfoChangedArgs a: PowerInfoChanged?.Invoke(this, a); break;
                case DiskInfoChangedEventArgs a: DiskInfoChanged?.Invoke(this, a); break;
                case WakeUpInfoChangedEventArgs a: WakeUpInfoChanged?.Invoke(this, a); break;
                case UpsideDownEventArgs a: UpsideDownChanged?.Invoke(this, a); break;
                case InitMeasurementEventArgs a: InitMeasurementEvent?.Invoke(this, a); break;
                case SetMeasurementParametersEventArgs a: SetMeasurementParametersEvent?.Invoke(this, a); break;
                default: throw new ArgumentException("No scanner event carries " + args.GetType().Name);
            }
        }
    }
}
