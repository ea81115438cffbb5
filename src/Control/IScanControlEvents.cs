namespace Alrinor.Scanning.Control
{
    using System;
    using Alrinor.Scanning.Measurement;

    /// <summary>
    /// Interface which defines events that are triggered by the scan control.
    /// </summary>
    public interface IScanControlEvents
    {
        /// <summary>
        /// Event occurring to indicate progress has changed for a certain scan step.
        /// </summary>
        event EventHandler<ProgressEventArgs> ProgressChangedEvent;

        /// <summary>
        /// Event occurring to indicate scan control notifications.
        /// </summary>
        event EventHandler<Notification> NotificationEvent;

        /// <summary>
        /// Event occurring when the power source active state has changed.
        /// </summary>
        event EventHandler<ActivePowerSourceChangedArgs> ActivePowerSourceChanged;

        /// <summary>
        /// Event occurring when the scan parameters have changed.
        /// </summary>
        event EventHandler<ScanParametersChangedEventArgs> ScanParametersChangedEvent;

        /// <summary>
        /// Event occurring when the scan control state has changed.
        /// </summary>
        event EventHandler<ScanControlStateChangedArgs> ScanControlStateChanged;

        /// <summary>
        /// Event occurring when the power info has changed.
        /// </summary>
        event EventHandler<PowerInfoChangedArgs> PowerInfoChanged;

        /// <summary>
        /// Event occurring when the disk info has changed.
        /// </summary>
        event EventHandler<DiskInfoChangedEventArgs> DiskInfoChanged;

        /// <summary>
        /// Event occurring on changes to the Wake up state change.
        /// </summary>
        event EventHandler<WakeUpInfoChangedEventArgs> WakeUpInfoChanged;

        /// <summary>
        /// Event occurring on changes to the upside down state.
        /// </summary>
        event EventHandler<UpsideDownEventArgs> UpsideDownChanged;
    }
}
