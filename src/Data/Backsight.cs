using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Defines one backsight measurement for a station.
    /// </summary>
    [DataContract]
    public class Backsight : INotifyPropertyChanged
    {
        /// <summary>
        /// Serialized as the field rather than the property, so restoring from data sets it without
        /// the Freezed check and without raising PropertyChanged.
        /// </summary>
        [DataMember]
        private Boolean _UsedForCalculation;

        /// <summary>
        /// Initializes a new instance of the <see cref="Backsight"/> class.
        /// </summary>
        /// <param name="stationCoordinates">The coordinates of the station where the measurement is taken.</param>
        /// <param name="backsightScan">The target scan performed on the backsight target.</param>
        /// <param name="measuredCenter">The best estimated measured center of the backsight target.</param>
        /// <param name="usedForCalculation">
        /// Pass <c>true</c> to include the backsight measurement during resecting of the station coordinates.
        /// </param>
        /// <param name="orgCoordinates">The actual coordinate of the backsight target.</param>
        /// <param name="deltaAz">The initial delta azimuth, this is used for describing how much the azimuth was adjusted when this achor was measured</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Backsight(Coordinate stationCoordinates, TargetScanResult backsightScan, Coordinate measuredCenter, Boolean usedForCalculation, Coordinate orgCoordinates, Double deltaAz = 0)
            : this(stationCoordinates, backsightScan.Target, measuredCenter, usedForCalculation, orgCoordinates, deltaAz)
        {
            // Only this overload sets Scan. The overload that takes a Target leaves it null.
            Scan = backsightScan;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Backsight"/> class.
        /// </summary>
        /// <param name="stationCoordinates">The coordinates of the station where the measurement is taken.</param>
        /// <param name="target">The target on the backsight.</param>
        /// <param name="measuredCenter">The best estimated measured center of the backsight target.</param>
        /// <param name="usedForCalculation">
        /// Pass <c>true</c> to include the backsight measurement during resecting of the station coordinates.
        /// </param>
        /// <param name="orgCoordinates">The actual coordinate of the backsight target.</param>
        /// <param name="deltaAz">The initial delta azimuth, this is used for describing how much the azimuth was adjusted when this achor was measured</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Backsight(Coordinate stationCoordinates, Target target, Coordinate measuredCenter, Boolean usedForCalculation, Coordinate orgCoordinates, Double deltaAz = 0)
        {
            // Freezed is still false during construction, so this assignment cannot throw.
            this.UsedForCalculation = usedForCalculation;
            this.OrgCoordinates = orgCoordinates;
            this.Target = target;
            this.MeasuredCenter = measuredCenter;
            this.MeasuredDistance = measuredCenter == null ? null : measuredCenter - stationCoordinates;
            this.OrgDistance = orgCoordinates == null ? null : orgCoordinates - stationCoordinates;
            this.DeltaAzimuth = deltaAz;
        }

        /// <summary>
        /// Only these four inputs change. Scan, DeltaAzimuth, UsedForCalculation and Freezed keep
        /// their values, and Freezed does not block this update.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Update(Target target, Coordinate stationCoordinates, Coordinate orgCoordinate, Coordinate measuredCenter)
        {
            this.MeasuredCenter = measuredCenter;
            this.OrgCoordinates = orgCoordinate;
            // Both distances are rebuilt from the new station, so they stay relative to the same
            // station. A missing coordinate leaves its distance null.
            this.MeasuredDistance = this.MeasuredCenter == null ? null : this.MeasuredCenter - stationCoordinates;
            this.OrgDistance = this.OrgCoordinates == null ? null : this.OrgCoordinates - stationCoordinates;
            this.Target = target;
            // Notifications are raised only after every field is assigned, so handlers read a
            // consistent state. Delta, DeltaHorizontalDistance and DeltaSlopeDistance have no
            // setters, so their changes are announced here. A new derived property needs its own
            // line in this list.
            this.OnPropertyChanged("OrgCoordinates");
            this.OnPropertyChanged("Target");
            this.OnPropertyChanged("MeasuredCenter");
            this.OnPropertyChanged("MeasuredDistance");
            this.OnPropertyChanged("OrgDistance");
            this.OnPropertyChanged("Delta");
            this.OnPropertyChanged("DeltaHorizontalDistance");
            this.OnPropertyChanged("DeltaSlopeDistance");
        }

        /// <summary>
        /// Gets the best calculated center of the target.
        /// </summary>
        [DataMember]
        public Coordinate OrgCoordinates { get; private set; }

        /// <summary>
        /// Gets the center of the target as it has been measured by this scan.
        /// </summary>
        [DataMember]
        public Coordinate MeasuredCenter { get; private set; }

        /// <summary>
        /// Gets the original distance from the target.
        /// </summary>
        [DataMember]
        public Vector OrgDistance { get; private set; }

        /// <summary>
        /// Gets the measured distance from the target.
        /// </summary>
        [DataMember]
        public Vector MeasuredDistance { get; private set; }

        /// <summary>
        /// Gets the target.
        /// </summary>
        [DataMember]
        public Target Target { get; private set; }

        /// <summary>
        /// Provides the target scan result.
        /// </summary>
        [DataMember]
        public TargetScanResult Scan { get; private set; }

        /// <summary>
        /// Gets a value indicating that the value has been frozen by calculation and is not changeable anymore.
        /// </summary>
        [DataMember]
        public Boolean Freezed { get; internal set; }

        /// <summary>
        /// Should this backsight be included into resecting.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// This property is setable as long as the value is not locked due to resectioning.
        /// </exception>
        public Boolean UsedForCalculation
        {
            get
            {
                return this._UsedForCalculation;
            }
            set
            {
                // Returning on an unchanged value comes before the freeze check, so assigning the
                // current value to a frozen backsight does not throw and raises no event.
                if (_UsedForCalculation == value)
                {
                    return;
                }

                if (this.Freezed)
                {
                    throw new InvalidOperationException("Backsight is already frozen");
                }

                _UsedForCalculation = value;

                this.OnPropertyChanged("UsedForCalculation");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected internal virtual void OnPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Vector Delta
        {
            get
            {
                // Delta is null whenever either distance is missing.
                if (OrgDistance == null || MeasuredDistance == null)
                    return null;
                return MeasuredDistance - OrgDistance;
            }
        }
        /// <summary>
        /// Gets the initial delta azimuth, this is used for describing how much the azimuth was adjusted when this achor was measured.
        /// </summary>
        [DataMember]
        public Double DeltaAzimuth { get; private set; }
        /// <summary>
        /// Gets the distance horizontally from the original point.
        /// </summary>
        public Double DeltaHorizontalDistance
        {
            get
            {
                if (OrgDistance == null || MeasuredDistance == null)
                    return 0;

                // A missing distance gives 0 here, while Delta gives null, so "not measured" looks
                // the same as "no deviation". For example, a measured horizontal distance of 12.30
                // and an original of 12.25 give 0.05. A positive value means the target was
                // measured farther away than expected.
                return MeasuredDistance.HorizontalDistance - OrgDistance.HorizontalDistance;
            }
        }
        /// <summary>
        /// Gets the distance in slopes from the original distance.
        /// </summary>
        public Double DeltaSlopeDistance
        {
            get
            {
                // A missing distance gives 0, the same as in DeltaHorizontalDistance.
                if (OrgDistance == null || MeasuredDistance == null)
                    return 0;

                return MeasuredDistance.Distance - OrgDistance.Distance;
            }
        }
    }
}
