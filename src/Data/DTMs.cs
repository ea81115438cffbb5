/*
 * Holds the measurement conditions for a scan (temperature, pressure, ground height, user-defined
 * ppm) and two ppm corrections that scale raw ranges. Setting either ppm correction recomputes its
 * float scale factor, so the factors stay in step with the ppm values whether those come from a
 * constructor, a caller or deserialization. CalculateRealRangeMeter applies the factors, IsValid
 * checks the conditions against fixed bounds, and Equals and GetHashCode compare every value
 * except Id. DataChangedEvent is a read-only argument object carrying a transaction id, a project
 * id and a change kind.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Versioning;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    ///     Container class for environmental correction values. The scale error tells how many ppm the distance-
    ///     measurements were wrong at reference conditions.
    /// </summary>
    [DataContract]
    public class EnvironmentalCorrection : IAtmosphericCorrection, IGeometricCorrection
    {
        #region Member variables
        /// <summary>
        /// Reference conditions used by LsaCorrection, which pairs them with NaN ground height and
        /// NaN user-defined correction and zero ppm corrections.
        /// </summary>
        public const double LsaTemperatureInGradC = +12.0;
        public const double LsaPressureInMilliBar = 1013.25;
        public const double LsaHumidityInPercent = 60.0;

        //LLK limits adopted from LS600 Status 2 Data Items
        public const double MinTemperature = -20; //min
        /// <summary>
        /// IsValid treats these bounds as inclusive, so a temperature of exactly 50 or a pressure
        /// of exactly 600 passes.
        /// </summary>
        public const double MaxTemperature = 50; //max
        public const double MinPressure = 600; //min
        public const double MaxPressure = 1060; //max
        /// <summary>
        /// Ground height and user-defined correction are checked against these bounds only when
        /// they are not NaN.
        /// </summary>
        public const double MinGroundHeight = -2000; //min
        public const double MaxGroundHeight = 4000; //max
        public const double MinUserDefCorrection = -1000; //min
        public const double MaxUserDefCorrection = 1000; //max

        /// <summary>
        /// Written only through AtmosphericCorrectionInPpm, whose setter also refreshes
        /// AtmosphericScaleFactor.
        /// </summary>
        private double _atmosphericCorrectionInPpm;

        //not user visible information
        private double _geometricCorrectionInPpm;
        #endregion

        #region Constructors
        /// <summary>
        /// Assigning through the ppm properties rather than the fields is what computes both scale
        /// factors, so no factor is left at its default of 0.
        /// </summary>
        public EnvironmentalCorrection(Guid id, double temperatureInGradC, double pressureInMilliBar, double groundHeight,
            double userDefGeometricCorrectionInPpm, double atmosphericCorrectionInPpm,
            double geometricCorrectionInPpm, bool applyToScans)
        {
            Id = id;
            TemperatureInGradC = temperatureInGradC;
            PressureInMilliBar = pressureInMilliBar;
            GroundHeight = groundHeight;
            UserDefGeometricCorrectionInPpm = userDefGeometricCorrectionInPpm;
            AtmosphericCorrectionInPpm = atmosphericCorrectionInPpm;
            GeometricCorrectionInPpm = geometricCorrectionInPpm;
            ApplyToScans = applyToScans;
        }

        /// <summary>
        /// Each call gets a fresh Guid, so otherwise identical instances differ in Id, which Equals
        /// and GetHashCode ignore.
        /// </summary>
        public EnvironmentalCorrection(double temperatureInGradC, double pressureInMilliBar, double groundHeight,
            double userDefGeometricCorrectionInPpm, double atmosphericCorrectionInPpm,
            double geometricCorrectionInPpm, bool applyToScans)
            : this(Guid.NewGuid(), temperatureInGradC, pressureInMilliBar, groundHeight, userDefGeometricCorrectionInPpm,
                atmosphericCorrectionInPpm, geometricCorrectionInPpm, applyToScans)
        {
        }

        /// <summary>
        /// This constructor sets both ppm corrections to 0, so both scale factors are 1, and
        /// ApplyToScans is false.
        /// </summary>
        public EnvironmentalCorrection(double temperatureInGradC, double pressureInMilliBar, double groundHeight,
            double userDefGeometricCorrectionInPpm)
            : this(temperatureInGradC, pressureInMilliBar, groundHeight, userDefGeometricCorrectionInPpm, 0.0, 0.0, false)
        {
        }
        #endregion

        #region IAtmosphericCorrection members

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public double TemperatureInGradC { get; set; }

        [DataMember]
        public double PressureInMilliBar { get; set; }

        [DataMember]
        public double GroundHeight { get; set; }

        [DataMember]
        public double UserDefGeometricCorrectionInPpm { get; set; }

        [DataMember]
        public bool ApplyToScans { get; set; }
        #endregion

        #region IGeometricCorrection Members

        /// <summary>
        /// The data member is the property, so the setter runs when the object is deserialized and
        /// the scale factor, which is not serialized itself, is rebuilt.
        /// </summary>
        [DataMember(Name = "AtmosphericCorrectionInPpm")]
        public double AtmosphericCorrectionInPpm
        {
            get { return _atmosphericCorrectionInPpm; }
            set
            {
                _atmosphericCorrectionInPpm = value;
                // Example: 20 ppm gives 1 + 20e-6 = 1.00002 and -40 ppm gives 0.99996; the float
                // cast keeps about seven significant digits.
                AtmosphericScaleFactor = (float)(1.0 + (_atmosphericCorrectionInPpm * 1e-6));
            }
        }

        [DataMember(Name = "GeometricCorrectionInPpm")]
        public double GeometricCorrectionInPpm
        {
            get { return _geometricCorrectionInPpm; }
            set
            {
                _geometricCorrectionInPpm = value;
                // Same conversion as the atmospheric factor: 10 ppm gives 1.00001.
                GeometricScaleFactor = (float)(1.0 + (_geometricCorrectionInPpm * 1e-6));
            }
        }


        #endregion

        #region Private Properties

        /// <summary>
        /// Only the ppm setters assign these factors, and they carry no DataMember, so they are
        /// derived state.
        /// </summary>
        public float AtmosphericScaleFactor { get; private set; }

        public float GeometricScaleFactor { get; private set; }

        #endregion

        #region public methods

        public bool HasAtmosphericScaleFactor
        {
            get
            {
                // Corrections within ±0.0001 ppm count as absent, e.g. 0.00005 ppm is not
                // significant.
                return (Math.Abs(AtmosphericCorrectionInPpm) > 0.0001);
            }
        }
        public bool HasGeometricScaleFactor
        {
            get
            {
                return (Math.Abs(GeometricCorrectionInPpm) > 0.0001);
            }
        }

        public bool IsSignificant
        {
            get
            {
                // True when either correction exceeds the threshold; CalculateRealRangeMeter
                // returns the range unchanged otherwise.
                return (HasAtmosphericScaleFactor || HasGeometricScaleFactor);
            }
        }

        /// <summary>
        /// Scales a raw range to the real range in meters, like the measured center in
        /// EnvironmentalCorrectionExtension: the atmospheric factor always, the geometric one for
        /// target scans and, when ApplyToScans is set, for other scans. A correction that is not
        /// significant leaves the range as it is.
        /// </summary>
        public float CalculateRealRangeMeter(float range, bool isTargetScan)
        {
            if (!IsSignificant)
                return range;
            // Example: range 100, atmospheric 20 ppm, geometric -10 ppm. A target scan gives 100 ×
            // 1.00002 × 0.99999 ≈ 100.001; a non-target scan with ApplyToScans false gives 100 ×
            // 1.00002 = 100.002.
            return (isTargetScan || ApplyToScans) ? range * AtmosphericScaleFactor * GeometricScaleFactor : range * AtmosphericScaleFactor;
        }

        /// <summary>
        /// Comparing exact runtime types means a derived instance never equals a base instance,
        /// even with the same values.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((EnvironmentalCorrection)obj);
        }

        /// <summary>
        /// Compares every value but Id. NaN ground height and NaN user-defined correction, as in
        /// LsaCorrection, match each other.
        /// </summary>
        protected bool Equals(EnvironmentalCorrection ec)
        {
            return
                TemperatureInGradC.Equals(ec.TemperatureInGradC) &&
                PressureInMilliBar.Equals(ec.PressureInMilliBar) &&
                (GroundHeight.Equals(ec.GroundHeight) || (double.IsNaN(GroundHeight) && double.IsNaN(ec.GroundHeight))) &&
                (UserDefGeometricCorrectionInPpm.Equals(ec.UserDefGeometricCorrectionInPpm) ||
                    (double.IsNaN(UserDefGeometricCorrectionInPpm) && double.IsNaN(ec.UserDefGeometricCorrectionInPpm))) &&
                AtmosphericCorrectionInPpm.Equals(ec.AtmosphericCorrectionInPpm) &&
                GeometricCorrectionInPpm.Equals(ec.GeometricCorrectionInPpm) &&
                ApplyToScans.Equals(ec.ApplyToScans);
        }

        public override int GetHashCode()
        {
            // Combines the same values Equals compares, leaving Id out so equal instances get
            // equal hashes; each step multiplies by 397 and XORs the next field hash.
            var hashCode = TemperatureInGradC.GetHashCode();
            hashCode = (hashCode * 397) ^ PressureInMilliBar.GetHashCode();
            hashCode = (hashCode * 397) ^ GroundHeight.GetHashCode();
            hashCode = (hashCode * 397) ^ UserDefGeometricCorrectionInPpm.GetHashCode();
            hashCode = (hashCode * 397) ^ AtmosphericCorrectionInPpm.GetHashCode();
            hashCode = (hashCode * 397) ^ GeometricCorrectionInPpm.GetHashCode();
            hashCode = (hashCode * 397) ^ ApplyToScans.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Goes through the constructor that makes a new Guid, so the copy has a different Id but
        /// still equals the source.
        /// </summary>
        public EnvironmentalCorrection CloneT()
        {
            return new EnvironmentalCorrection(TemperatureInGradC, PressureInMilliBar, GroundHeight,
                UserDefGeometricCorrectionInPpm, AtmosphericCorrectionInPpm, GeometricCorrectionInPpm, ApplyToScans);
        }

        public override string ToString()
        {
            // Temperature, height and user-defined correction are shown with one decimal; pressure
            // and both ppm corrections with two.
            return
                $"EnvironmentalCorrection: T = {TemperatureInGradC:F1} °C, P = {PressureInMilliBar:F2} mbar, H = {GroundHeight:F1} m, UserDef = {UserDefGeometricCorrectionInPpm:F1} ppm, Atmospheric = {AtmosphericCorrectionInPpm:F2} ppm, Geometric = {GeometricCorrectionInPpm:F2} ppm.";
        }

        #endregion

        /// <summary>
        /// Returns a new instance on each read, with an empty Guid as Id. NaN height and
        /// user-defined correction skip those checks in IsValid, and zero ppm corrections make it
        /// not significant.
        /// </summary>
        public static EnvironmentalCorrection LsaCorrection
        {
            get
            {
                return new EnvironmentalCorrection(Guid.Empty,
                    LsaTemperatureInGradC, LsaPressureInMilliBar, double.NaN, double.NaN, 0.0, 0.0, false);
            }
        }

        /// <summary>
        /// Checks run in order and return false at the first out-of-range value; all passing
        /// returns true.
        /// </summary>
        public bool IsValid()
        {
            if (TemperatureInGradC > MaxTemperature || TemperatureInGradC < MinTemperature)
            {
                return false;
            }

            if (PressureInMilliBar > MaxPressure || PressureInMilliBar < MinPressure)
            {
                return false;
            }

            if (!double.IsNaN(GroundHeight))
            {
                if (GroundHeight > MaxGroundHeight || GroundHeight < MinGroundHeight)
                {
                    return false;
                }
            }

            if (!double.IsNaN(UserDefGeometricCorrectionInPpm))
            {
                if (UserDefGeometricCorrectionInPpm > MaxUserDefCorrection ||
                    UserDefGeometricCorrectionInPpm < MinUserDefCorrection)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Carries what changed, in which project and under which transaction; the values are fixed
    /// once constructed because the setters are private.
    /// </summary>
    public class DataChangedEvent : EventArgs
    {
        /// <summary>
        /// Stores the arguments as given, with no check for empty Guids.
        /// </summary>
        public DataChangedEvent(Guid transactionId, Guid projectId, DataChange changeType)
        {
            TransactionId = transactionId;
            ProjectId = projectId;
            ChangeType = changeType;
        }

        public Guid TransactionId { get; private set; }

        public Guid ProjectId { get; private set; }

        public DataChange ChangeType { get; private set; }
    }
}
