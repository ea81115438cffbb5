using System;
using System.ComponentModel;
using Alrinor.Scanning.Control;
using Alrinor.Scanning.Data;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Basic setting for scanning. Defines distance and angular resolution.
    /// </summary>
    /// <remarks>
    /// Angle resolution defines the space between scanned points at a specified distance from the instrument.
    /// For example, if we chose 10m distance and an angular resolution of 0.005 rad (50mm/10m) we expect to scan
    /// adjustent poins (at a distance of 10m) to be 50mm away from each other.
    /// </remarks>
    /// <seealso cref="Measurement.AngularResolution"/>
    public class ScanSetting: ICloneable
    {
        /// <summary>
        /// 0.05 rad
        /// </summary>
        public const double DefaultResolution = 0.05;

        /// <summary>
        /// 0.00156 rad
        /// </summary>
        public const double SecondHighestResolution = 0.00156;

        /// <summary>
        /// 0.00078 rad
        /// </summary>
        public const double HighestResolution = 0.00078;

        /// <summary>
        /// 0.00625 rad
        /// </summary>
        public const double ExtendedRangeLowestResolution = 0.00625;

        /// <summary>
        /// Defines from where the resolution parameters originate from.
        /// </summary>
        public ResolutionType ResolutionType
        {
            get { return _resolutionType; }
            set { 
                if (value == _resolutionType) 
                    return; 
                _resolutionType = value; 
                RaiseChanged(); 
            }
        }

        ResolutionType _resolutionType;

        /// <summary>
        /// Gets or sets the distance.
        /// </summary>
        /// <value>
        /// The distance.
        /// </value>
        public double Distance
        {
            get { return _distance; }
            set
            {
                // Values between 0 and 0.4 are raised to 0.4. Zero and negative values are not
                // touched by this clamp and are stored as given.
                if (value > 0.0 && value < 0.4)
                    value = 0.4;
               
                // double.Epsilon is the smallest positive double, so only an exactly equal value
                // is treated as unchanged and skips the event.
                if (Math.Abs(value - _distance) < double.Epsilon) 
                    return; 

                _distance = value; 

                RaiseChanged(); 
            }
        }

        double _distance;


        /// <summary>
        /// Gets or sets the horizontal resolution.
        /// </summary>
        /// <value>
        /// The horizontal resolution.
        /// </value>
        public double HorizontalResolution
        {
            get { return _horizontalResolution; }
            set { 
                // A change smaller than 1E-8 is ignored. A value near zero is also ignored, so the
                // old resolution stays and no event is raised.
                if (Math.Abs(value - _horizontalResolution) < 1E-8 || Math.Abs(value) < 1E-8) 
                    return; 
                _horizontalResolution = value; 
                RaiseChanged(); 
            }
        }

        double _horizontalResolution;

        /// <summary>
        /// Gets or sets the vertical resolution.
        /// </summary>
        /// <value>
        /// The vertical resolution.
        /// </value>
        public double VerticalResolution
        {
            get { return _verticalResolution; }
            set { 
                // Uses the same rules as HorizontalResolution: changes below 1E-8 and near-zero
                // values leave the stored value and raise nothing.
                if (Math.Abs(value - _verticalResolution) < 1E-8 || Math.Abs(value) < 1E-8) 
                    return; 
                _verticalResolution = value;
                RaiseChanged(); 
            }
        }

        double _verticalResolution;

        /// <summary>
        /// Gets or sets the type of the quality.
        /// </summary>
        /// <value>
        /// The type of the quality.
        /// </value>
        public QualityType QualityType
        {
            get { return _qualityType; }
            set { 
                if (value == _qualityType) 
                    return; 
                _qualityType = value; 
                RaiseChanged(); 
            }
        }

        QualityType _qualityType;

        /// <summary>
        /// Gets or sets the type of the task.
        /// </summary>
        /// <value>
        /// The type of the task.
        /// </value>
        public TaskType TaskType
        {
            get { return _taskType; }
            set {
                if (_taskType == value)
                    return;
                _taskType = value;
                RaiseChanged();
            }
        }

        TaskType _taskType;


        /// <summary>
        /// Gets or sets the resolution reference distance.
        /// </summary>
        /// <value>
        /// The resolution reference distance.
        /// </value>
        public ResolutionReferenceDistance ResolutionReferenceDistance
        {
            get { return _resolutionReferenceDistance; }
            set { 
                if (value == _resolutionReferenceDistance) 
                    return; 
                _resolutionReferenceDistance = value; 
                RaiseChanged(); 
            }
        }

        ResolutionReferenceDistance _resolutionReferenceDistance;


        /// <summary>
        /// The control state needed to execute the scan.
        /// </summary>
        public ScanControlState NeededScanControlState
        {
            get {
                // The result is a flag combination. Every imaging task also needs the camera. Any
                // TaskType not listed here throws, so a new task value must be added to this
                // switch.
                switch (TaskType)
                {
                    case TaskType.RangeScan:
                    case TaskType.DoubleScan:
                        return ScanControlState.SensorReady | ScanControlState.EDMReady;
                    case TaskType.Imaging:
                    case TaskType.RangeAndImaging:
                    case TaskType.DoubleScanAndImaging:
                        return ScanControlState.SensorReady | ScanControlState.EDMReady | ScanControlState.CameraReady;
                    default:
                        throw new InvalidEnumArgumentException("TaskType");
                }
            }
        }


        public RangeScanMode RangeScanMode {
            get { return _rangeScanMode; }
            set {
                if (_rangeScanMode == value)
                    return;
                _rangeScanMode = value;
                RaiseChanged();
            }
        }

        RangeScanMode _rangeScanMode;

        public double ResolutionInMmAt10Metters
        {
            // Treats VerticalResolution as point spacing in metres at Distance and scales it to
            // millimetres at 10 m. For example, 0.05 at 10 m gives 1000*10*0.05/10 = 50, and 0.05
            // at 20 m gives 25.
            get { return 1000*10*VerticalResolution/Distance; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanSetting"/> class.
        /// </summary>
        public ScanSetting()
        {
            // RangeScanMode is not assigned and keeps its enum default.
            _distance = 10.0;
            _horizontalResolution = DefaultResolution;
            _verticalResolution = DefaultResolution;
            _qualityType = QualityType.Acc8_MovMean0;
            _resolutionType = ResolutionType.Custom;
            _resolutionReferenceDistance = ResolutionReferenceDistance.Fixed;
            _taskType = TaskType.RangeScan;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanSetting"/> class.
        /// </summary>
        /// <param name="distance">The distance.</param>
        /// <param name="horizontalResolution">The horizontal resolution.</param>
        /// <param name="verticalResolution">The vertical resolution.</param>
        /// <param name="qualityType">Type of quality.</param>
        /// <param name="resolutionType">Type of resolution.</param>
        /// <param name="resolutionReferenceDistance">The resolution reference distance.</param>
        public ScanSetting(double distance, double horizontalResolution, double verticalResolution, QualityType qualityType, ResolutionType resolutionType, ResolutionReferenceDistance resolutionReferenceDistance)
        {
            // Assigns the fields directly, so the 0.4 clamp, the zero guards and the event are all
            // bypassed. TaskType and RangeScanMode keep their enum defaults.
            _distance = distance;
            _horizontalResolution = horizontalResolution;
            _verticalResolution = verticalResolution;
            _qualityType = qualityType;
            _resolutionType = resolutionType;
            _resolutionReferenceDistance = resolutionReferenceDistance;
        }


        /// <summary>
        /// Raised synchronously on the thread that made the change, once per effective property
        /// change, or once per Change call.
        /// </summary>
        public event Action SettingsChanged;

        void RaiseChanged()
        {
            if (SettingsChanged != null)
            {
                SettingsChanged();
            }
        }

        public void Change(double distance, double horizontalResolution, double verticalResolution, ResolutionType resolutionType, QualityType qualityType, ResolutionReferenceDistance resolutionReferenceDistance, RangeScanMode rangeScanMode, bool notifyChange)
        {
            // Writes every field directly and skips the setter clamp and guards. TaskType is left
            // unchanged. At most one event is raised, and it is raised even if no value differed.
            _resolutionType = resolutionType;
            _distance = distance;
            _horizontalResolution = horizontalResolution;
            _verticalResolution = verticalResolution;
            _qualityType = qualityType;
            _resolutionReferenceDistance = resolutionReferenceDistance;
            _rangeScanMode = rangeScanMode;
            if (notifyChange)
                RaiseChanged();
        }

        public void Change(double distance, double horizontalResolution, double verticalResolution, ResolutionType resolutionType, QualityType qualityType, ResolutionReferenceDistance resolutionReferenceDistance, RangeScanMode rangeScanMode)
        {
            Change(distance, horizontalResolution, verticalResolution, resolutionType, qualityType, resolutionReferenceDistance, rangeScanMode, true);
        }

        public void Change(ScanSetting other)
        {
            // TaskType is not copied from other. A null other throws when its properties are read.
            Change(other.Distance, other.HorizontalResolution, other.VerticalResolution, other.ResolutionType, other.QualityType, other.ResolutionReferenceDistance, other.RangeScanMode);
        }

        public ScanSetting CloneT()
        {
            // TaskType and RangeScanMode go through their setters after construction. The new
            // object has no subscribers at that point, so nothing is notified. SettingsChanged
            // handlers are not carried over to the copy.
            var ss = new ScanSetting(_distance, _horizontalResolution, _verticalResolution, _qualityType, _resolutionType, _resolutionReferenceDistance)
            {
                TaskType = TaskType,
                RangeScanMode = this.RangeScanMode
            };
            return ss;
        }

        public object Clone()
        {
            return CloneT();
        }

        /// <summary>
        /// Both arguments are taken as metres. The angular resolution they define is reprojected to
        /// a 10 m reference distance.
        /// </summary>
        public static AngularResolution GetNormalizedResolution(double resolution, double distance)
        {
            var angularResolution =
                new AngularResolution(Alrinor.Scanning.Distance.FromMeters(resolution), Alrinor.Scanning.Distance.FromMeters(distance));
            return angularResolution.ReprojectDistance(Alrinor.Scanning.Distance.FromMeters(10));
        }

        /// <summary>
        /// Sets the same spacing in both directions, referenced to 10 m. Each setter can raise its
        /// own event, so subscribers may be notified up to three times. A zero value leaves both
        /// resolutions unchanged.
        /// </summary>
        public void SetResolution(double horizontalResolution)
        {
            HorizontalResolution = horizontalResolution;
            VerticalResolution = horizontalResolution;
            Distance = 10.0;
        }

        protected bool Equals(ScanSetting other)
        {
            // Compares doubles exactly, unlike the tolerances the setters use. This keeps it
            // consistent with GetHashCode, which hashes the exact bits.
            return _resolutionType == other._resolutionType && _distance.Equals(other._distance) && _horizontalResolution.Equals(other._horizontalResolution) && _verticalResolution.Equals(other._verticalResolution) && _qualityType == other._qualityType && _taskType == other._taskType && _resolutionReferenceDistance == other._resolutionReferenceDistance && _rangeScanMode == other._rangeScanMode;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so a derived instance never equals a base instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((ScanSetting) obj);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiplications by 397 wrap on overflow instead of throwing.
            // Every field compared in Equals is mixed in here, in the same set.
            unchecked
            {
                int hashCode = (int) _resolutionType;
                hashCode = (hashCode*397) ^ _distance.GetHashCode();
                hashCode = (hashCode*397) ^ _horizontalResolution.GetHashCode();
                hashCode = (hashCode*397) ^ _verticalResolution.GetHashCode();
                hashCode = (hashCode*397) ^ (int) _qualityType;
                hashCode = (hashCode*397) ^ (int) _taskType;
                hashCode = (hashCode*397) ^ (int) _resolutionReferenceDistance;
                hashCode = (hashCode*397) ^ (int) _rangeScanMode;
                return hashCode;
            }
        }

        public static bool operator ==(ScanSetting left, ScanSetting right)
        {
            // The static object.Equals handles null and same-reference cases before calling the
            // override, so comparing with null does not throw.
            return Equals(left, right);
        }

        public static bool operator !=(ScanSetting left, ScanSetting right)
        {
            return !Equals(left, right);
        }
    }
}
