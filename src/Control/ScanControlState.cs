namespace Alrinor.Scanning.Control
{
    /// <summary>
    /// Represents the current scan control state.
    /// </summary>
    /// <remarks>
    /// This enumeration represents hardware and software specific states at ones. The
    /// hardware related states are always within the first twelve bits, hence values up to 2048. All state bits after bit 12 are software related states.
    /// </remarks>
    [System.Flags]
    public enum ScanControlState : uint
    {
        /// <summary>
        /// Sensor ready for next target.
        /// </summary>
        SensorReady = 0x00001,

        /// <summary>
        /// EDM module ready to measure.
        /// </summary>
        EDMReady = 0x00002,

        /// <summary>
        /// Camera Ready.
        /// </summary>
        CameraReady = 0x00004,

        /// <summary>
        /// Laser ready (source powered).
        /// </summary>
        LaserReady = 0x00008,

        /// <summary>
        /// Bluetooth is ON.
        /// </summary>
        BluetoohAvailable = 0x00010,

        /// <summary>
        /// WLan is Available.
        /// </summary>
        WLanAvailable = 0x00020,

        /// <summary>
        /// Tilt sensors out of tilt range.
        /// </summary>
        TiltOutOfRange = 0x00040,

        /// <summary>
        /// The compensator is enabled.
        /// </summary>
        CompensatorEnabled = 0x00080,

        /// <summary>
        /// Bit indicating that calibration of tilt sensor is needed (Touch calibration).
        /// </summary>
        NeedTouchCalibration = 0x00100,

        /// <summary>
        /// Bit indicating that the turret is currently moving.
        /// </summary>
        Moving = 0x00200,

        /// <summary>
        /// Bit is set when the system is overheated.
        /// </summary>
        SystemOverheated = 0x00400,

        /// <summary>
        /// A WLan connection is established.
        /// </summary>
        WLanConnected = 0x00800,

        /// <summary>
        /// All sensor states combined.
        /// </summary>
        HWStates = 0xFFF,

        /// <summary>
        /// Bit indicating that a task is currently running.
        /// </summary>
        Running = 0x01000,

        /// <summary>
        /// Bit indicating wait for laser.
        /// </summary>
        WaitingForLaser = 0x02000,

        /// <summary>
        /// Bit indicating tilt calibration.
        /// </summary>
        CalibratingTilt = 0x04000,

        /// <summary>
        /// Bit indicating a scan is running.
        /// </summary>
        Scanning = 0x08000,

        /// <summary>
        /// Bit indicating a task is paused.
        /// </summary>
        Paused = 0x10000,

        /// <summary>
        /// Bit indicating that a measurement of the slope distance is running.
        /// </summary>
        MeasureDistance = 0x20000,

        /// <summary>
        /// Bit indicating that images are taken.
        /// </summary>
        TakingImage = 0x40000,

        /// <summary>
        /// Bit indicating that for a scan results are prepared.
        /// </summary>
        PrepareResultStorage = 0x80000,

        /// <summary>
        /// Bit indicating that a task measures targets and tries to fit them to the calculated position.
        /// </summary>
        TargetFitting = 0x100000,

        /// <summary>
        /// Bit indicating that the manual recording of images is est active.
        /// </summary>
        RecordingActive = 0x200000,

        /// <summary>
        /// Bit indicating that the ExtCameraLink is ready.
        /// </summary>
        ExtCameraReady = 0x400000,

        /// <summary>
        /// Bit indicating that the ExtCameraLink is in manual control mode.
        /// </summary>
        ExtCameraManual = 0x800000,

        /// <summary>
        /// Bit indicating that the scanner is currently within a wake up session.
        /// </summary>
        WakeUpSessionRunning = 0x1000000,

        /// <summary>
        /// The task sub state.
        /// </summary>
        TaskSubStates = 0x0FFFE000,

        /// <summary>Bit indicating that scanner is shutting down.</summary>
        ShuttingDown = 0x40000000,

        /// <summary>
        /// Bit indicating fault state.
        /// </summary>
        /// <remarks>A detailed error information can be derived when this bit is set.</remarks>
        Faulted = 0x80000000,
    }
}
