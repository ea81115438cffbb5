namespace Alrinor.Scanning.BackendAdapter
{
    using System;
    using Alrinor.Scanning.Measurement;

    /// <summary>
    /// Interface which defines events that are triggered by the scan control.
    /// </summary>
    public interface IMeasurementControlEvents
    {
        /// <summary>
        /// Event occurring to initialise the scan measurement.
        /// </summary>
        event EventHandler<InitMeasurementEventArgs> InitMeasurementEvent;

        /// <summary>
        /// Event occurring to set new scan measurement parameters.
        /// </summary>
        event EventHandler<SetMeasurementParametersEventArgs> SetMeasurementParametersEvent;
    }
}
