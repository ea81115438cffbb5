/*
 * Holds the scanner's settings as one serializable data contract, built either with defaults or as
 * a copy of another instance. The only logic beyond plain storage links two members: changing
 * CalibrateConpensatorBeforeFirstScan to false also clears CompensatorCalibrationRequired.
 * DataContractSerializer does not run constructors, so an instance read from data keeps zero,
 * false or null for members absent from that data instead of the defaults set here. ToString gives
 * a one-line summary of most settings.
 */
namespace Alrinor.Scanning.Control
{
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class ScannerConfiguration
    {
        #region Private Fields

        private TiltCompensation _tiltCompensation;
        /// <summary>
        /// Backs CancelScanWhenTiltOutOfRange; only the property is a DataMember, so this field
        /// name plays no part in the serialized form.
        /// </summary>
        private bool _shouldCancelScanWhenTiltOutOfRange;
        private bool _laserPlummetOn;
        private int _laserPlummetIntensity;
        private bool _baseBoardAutoRun;
        private bool _coolingFanOff;
        private bool? _azimuthMotorSwitch;
        private OptimizedGeoComMode _optimizedGeoComMode;
        private Baudrate? _ppsBaudrate;
        private int? _displayBrightnessInPercent;
        /// <summary>
        /// Backs CompensatorCalibrationRequired, which the CalibrateConpensatorBeforeFirstScan
        /// setter can force to false.
        /// </summary>
        private bool _requiresCompensatorCalibration;
        private bool? _invertWindowWhenUpsideDown;
        private PinCodeConfiguration _pinCodeConfiguration;

        #endregion

        #region Constructors

        /// <summary>
        /// BaseBoardAutoRun is not assigned here and so starts false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ScannerConfiguration()
        {
        	this.TiltCompensation = TiltCompensation.On;
            this.CancelScanWhenTiltOutOfRange = false;
            this.LaserPlummetOn = true;
            this.LaserPlummetIntensity = 100;
            this.CoolingFanOff = false;
            this.AzimuthMotorSwitch = true;
            this.OptimizedGeoComMode = OptimizedGeoComMode.Off;
            this.PpsBaudrate = Baudrate.Baudrate4800;
            // The field starts null, so this passes the setter's equality check; true leaves
            // CompensatorCalibrationRequired alone, and the next line sets it explicitly.
            this.CalibrateConpensatorBeforeFirstScan = true;
            this.CompensatorCalibrationRequired = false;
            this.DisplayBrightnessInPercent = 100;
            this.InvertWindowWhenUpsideDown = true;
            this.PinCodeConfiguration = new PinCodeConfiguration();
        }

        /// <summary>
        /// Copies every setting from other, which must not be null or the first read throws
        /// NullReferenceException. Two nullable members are replaced when null: AzimuthMotorSwitch
        /// becomes true and PpsBaudrate becomes default(Baudrate), the enum's zero value. The other
        /// nullable members are copied as they are, null included.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ScannerConfiguration(ScannerConfiguration other)
        {
        	this.TiltCompensation = other.TiltCompensation;
            this.CancelScanWhenTiltOutOfRange = other.CancelScanWhenTiltOutOfRange;
            this.LaserPlummetOn = other.LaserPlummetOn;
            this.LaserPlummetIntensity = other.LaserPlummetIntensity;
            this.BaseBoardAutoRun = other.BaseBoardAutoRun;
            this.CoolingFanOff = other.CoolingFanOff;
            this.AzimuthMotorSwitch = other.AzimuthMotorSwitch ?? true;
            this.OptimizedGeoComMode = other.OptimizedGeoComMode;
            this.PpsBaudrate = other.PpsBaudrate ?? default(Baudrate);
            // The setter may clear CompensatorCalibrationRequired here, but the next line then
            // copies other's value over it. Example: other with false and true ends as false and
            // true in the copy.
            this.CalibrateConpensatorBeforeFirstScan = other.CalibrateConpensatorBeforeFirstScan;
            this.CompensatorCalibrationRequired = other.CompensatorCalibrationRequired;
            this.DisplayBrightnessInPercent = other.DisplayBrightnessInPercent;
            this.InvertWindowWhenUpsideDown = other.InvertWindowWhenUpsideDown;
            this.PinCodeConfiguration = other.PinCodeConfiguration;
        }

        #endregion

        #region Public Properties

        [DataMember]
        public TiltCompensation TiltCompensation
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._tiltCompensation;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._tiltCompensation = value;
            }
        }

        [DataMember]
        public bool CancelScanWhenTiltOutOfRange
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._shouldCancelScanWhenTiltOutOfRange;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._shouldCancelScanWhenTiltOutOfRange = value;
            }
        }

        [DataMember]
        public bool LaserPlummetOn
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._laserPlummetOn;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._laserPlummetOn = value;
            }
        }

        /// <summary>
        /// No range check; any int is stored as given.
        /// </summary>
        [DataMember]
        public int LaserPlummetIntensity
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._laserPlummetIntensity;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._laserPlummetIntensity = value;
            }
        }

        [DataMember]
        public bool BaseBoardAutoRun
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._baseBoardAutoRun;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._baseBoardAutoRun = value;
            }
        }

        [DataMember]
        public bool CoolingFanOff
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._coolingFanOff;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._coolingFanOff = value;
            }
        }

        /// <summary>
        /// Nullable, so an unset value can be told apart from false; the copy constructor turns
        /// null into true.
        /// </summary>
        [DataMember]
        public bool? AzimuthMotorSwitch
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._azimuthMotorSwitch;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._azimuthMotorSwitch = value;
            }
        }

        [DataMember]
        public OptimizedGeoComMode OptimizedGeoComMode
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._optimizedGeoComMode;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._optimizedGeoComMode = value;
            }
        }

        /// <summary>
        /// Null survives serialization but not the copy constructor, which substitutes
        /// default(Baudrate).
        /// </summary>
        [DataMember]
        public Baudrate? PpsBaudrate
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._ppsBaudrate;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._ppsBaudrate = value;
            }
        }

        /// <summary>
        /// Not clamped; any int or null is stored, and the copy constructor keeps null.
        /// </summary>
        [DataMember]
        public int? DisplayBrightnessInPercent
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._displayBrightnessInPercent;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._displayBrightnessInPercent = value;
            }
        }
        
        private bool? _calibrateConpensatorBeforeFirstScan;

        [DataMember]
        public bool? CalibrateConpensatorBeforeFirstScan
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
        	get
            {
                return this._calibrateConpensatorBeforeFirstScan;
            }
        	// Returns early when the value is unchanged, using lifted equality, so null equals
        	// null. Only a change to false clears CompensatorCalibrationRequired; true and null
        	// leave it alone. Example: set false, then CompensatorCalibrationRequired = true, then
        	// false again, and it stays true because the second call returns early.
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this._calibrateConpensatorBeforeFirstScan == value)
                {
                    return;
                }

                this._calibrateConpensatorBeforeFirstScan = value;

                if (this._calibrateConpensatorBeforeFirstScan.HasValue
                    && !this._calibrateConpensatorBeforeFirstScan.Value)
                {
                    this.CompensatorCalibrationRequired = false;
                }
            }
        }

        /// <summary>
        /// Without an Order, DataContractSerializer handles members alphabetically, so this is set
        /// after CalibrateConpensatorBeforeFirstScan and the stored value wins over any clearing
        /// done by that setter.
        /// </summary>
        [DataMember]
        public bool CompensatorCalibrationRequired
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._requiresCompensatorCalibration;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._requiresCompensatorCalibration = value;
            }
        }

        [DataMember]
        public bool? InvertWindowWhenUpsideDown
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._invertWindowWhenUpsideDown;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._invertWindowWhenUpsideDown = value;
            }
        }

        /// <summary>
        /// The copy constructor assigns other's value directly rather than creating a new one.
        /// </summary>
        [DataMember]
        public PinCodeConfiguration PinCodeConfiguration
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._pinCodeConfiguration;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._pinCodeConfiguration = value;
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Formats only the first ten settings; brightness, CompensatorCalibrationRequired,
        /// InvertWindowWhenUpsideDown and PinCodeConfiguration are left out. A null nullable prints
        /// as empty text, so the output shows "PpsBaudrate: " followed by nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return string.Format(
                "TiltCompensator:{0}, CancelScanWhenOutOfTilt:{1}, LaserPlummet:{2}, LaserPlummetIntensity:{3} AutoRun:{4} CoolingFanOff:{5} AzimutMotorSwitch: {6} OptimizedGeoComMode: {7} PpsBaudrate: {8} CalibrateConpensatorBeforeFirstScan: {9} ",
                this.TiltCompensation,
                this.CancelScanWhenTiltOutOfRange,
                this.LaserPlummetOn,
                this.LaserPlummetIntensity,
                this.BaseBoardAutoRun,
                this.CoolingFanOff,
                this.AzimuthMotorSwitch,
                this.OptimizedGeoComMode,
                this.PpsBaudrate,
                this.CalibrateConpensatorBeforeFirstScan);
        }

        #endregion
    }
}
