using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using Alrinor.Scanning.Measurement;
using System.ComponentModel;
namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Result of a target scan
    /// </summary>
    [DataContract]
    [KnownType(typeof(CaATargetScanResult))]
    public class TargetScanResult : ScanResult, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public const string CamOriNamePrefix = "CamOri";

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TargetScanResult"/> class.
        /// </summary>
        internal TargetScanResult(Guid resultId, Guid executionContext, Guid projectId, Guid setupId, Guid activityId, DateTime begin)
            : base(resultId, executionContext, projectId, setupId, activityId, begin)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the target.
        /// </summary>
        [DataMember]
        public Target Target { get; set; }

        /// <summary>
        /// Gets the face of the target that was used
        /// </summary>
        [DataMember]
        public Face Face { get; internal set; }


        /// <summary>
        /// Center Target Coordinate
        /// </summary>
        [DataMember]
        public Coordinate Center { get; internal set; }

        /// <summary>
        /// Gets the coordinate of the center of the target using FaceI
        /// </summary>
        [DataMember]
        public Coordinate CenterFaceI { get; internal set; }

        /// <summary>
        /// Gets the coordinate of the center of the target using FaceII
        /// </summary>
        [DataMember]
        public Coordinate CenterFaceII { get; internal set; }


        /// <summary>
        /// Gets the center of the measured target.
        /// </summary>
        public SensorVector MeasuredCenter
        {
            get
            {
                switch (Face)
                {
                    case Face.I: return MeasuredCenterFaceI;
                    case Face.II: return MeasuredCenterFaceII;
                    case (Face.I | Face.II):
                        // Both faces must have a reading. When one is missing the result is null;
                        // it does not fall back to the face that has one.
                        if (MeasuredCenterFaceI == null || MeasuredCenterFaceII == null)
                            return null;
                        return SensorVector.Average(MeasuredCenterFaceI, MeasuredCenterFaceII);
                    default: return null;
                }
            }
        }


        /// <summary>
        /// Gets the normal of the measured target
        /// </summary>
        public SensorVector NormalVector
        {
            get
            {
                switch (Face)
                {
                    case Face.I: return NormalVectorFaceI;
                    case Face.II: return NormalVectorFaceII;

                    case (Face.I | Face.II):
                        // As with the center, a missing normal on either face gives null rather
                        // than the single available normal.
                        if (NormalVectorFaceI == null || NormalVectorFaceII == null)
                            return null;
                        return SensorVector.Average(NormalVectorFaceI, NormalVectorFaceII);
                    default: throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Gets the center of the measured target with FaceI
        /// </summary>
        [DataMember]
        public SensorVector MeasuredCenterFaceI { get; internal set; }

        /// <summary>
        /// Gets the normal of the measured target with FaceI
        /// </summary>
        [DataMember]
        public SensorVector NormalVectorFaceI { get; internal set; }

        /// <summary>
        /// Gets the center of the measured target with FaceII
        /// </summary>
        [DataMember]
        public SensorVector MeasuredCenterFaceII { get; internal set; }

        /// <summary>
        /// Gets the normal of the measured target with FaceII
        /// </summary>
        [DataMember]
        public SensorVector NormalVectorFaceII { get; internal set; }


        /// <summary>
        /// Gets the facedistance of the measured target with FaceI
        /// </summary>
        [DataMember]
        public Distance PlaneDistanceFaceI { get; internal set; }

        /// <summary>
        /// Gets the Targetrotation of the measured target with FaceI
        /// </summary>
        [DataMember]
        public Angle TargetRotationFaceI { get; internal set; }

        /// <summary>
        /// Gets the facedistance of the measured target with FaceII
        /// </summary>
        [DataMember]
        public Distance PlaneDistanceFaceII { get; internal set; }

        /// <summary>
        /// Gets the Targetrotation of the measured target with FaceII
        /// </summary>
        [DataMember]
        public Angle TargetRotationFaceII { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether this instance has two faces.
        /// </summary>
        public bool HasTwoFaces
        {
            // True only when both face flags are set and no other flag is.
            get { return Face == (Face.I | Face.II); }
        }

        public virtual TargetScanResultState TargetScanResultState
        {
            get
            {
                // The state depends only on whether a measured center is available for the current
                // Face.
                if (MeasuredCenter != null)
                    return TargetScanResultState.OK;
                else
                    return TargetScanResultState.Bad;
            }
        }

        public bool IsFlat
        {
            get
            {
                // Only a sphere fit counts as not flat; every other fit type is treated as flat.
                if(Target.FitType == TargetFitType.Sphere)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        #endregion

        #region Public/Internal Methods

        internal void UpdateCenterCoordinates(Setup setup)
        {
            // This check runs before anything is assigned, so a frozen result is left untouched.
            if (Freezed)
                throw new InvalidOperationException("This Result is already freezed");


            this.CenterFaceI = UpdateOrCreateCoordinate(setup, this.CenterFaceI, MeasuredCenterFaceI);
            this.CenterFaceII = UpdateOrCreateCoordinate(setup, this.CenterFaceII, MeasuredCenterFaceII);

            switch (Face)
            {
                case Face.I: this.Center = CenterFaceI; break;

                case Face.II: this.Center = CenterFaceII; break;
                case Face.I | Face.II:
                    if (this.CenterFaceI == null || this.CenterFaceII == null)
                    {
                        this.Center = null;
                    }
                    else
                    {
                        // With both faces, Center comes from the averaged measured vector, not
                        // from averaging the two face coordinates. It keeps the Id of the previous
                        // Center.
                        Center = UpdateOrCreateCoordinate(setup, Center, MeasuredCenter);
                    }
                    break;
                // CenterFaceI and CenterFaceII have already been replaced when this throws, and no
                // change event is raised.
                default: throw new NotSupportedException();
            }

            // Events are raised only after all three coordinates are set, so listeners see
            // consistent values.
            OnPropertyChanged("CenterFaceI");
            OnPropertyChanged("CenterFaceII");
            OnPropertyChanged("Center");

        }

        /// <summary>
        /// Gets the vector to target ground.
        /// </summary>
        /// <param name="setup">The setup.</param>
        /// <param name="measuredCenter">The measured center.</param>
        /// <param name="applyScaleFactor">if set to <c>true</c> [apply scale factor].</param>
        /// <returns>The vector to the target ground</returns>
        public Vector GetVectorToTargetGround(Setup setup, SensorVector measuredCenter, Boolean applyScaleFactor = true, Boolean upsideDown = false)
        {
            if (setup == null || measuredCenter == null || this.Target == null)
                return null;

            Direction dir;
            double dist;

            // Unscaled values are used only when a significant environmental correction exists.
            // Otherwise the measured center is used as given, even if applyScaleFactor is false.
            if (!applyScaleFactor && this.EnvironmentalCorrection != null && this.EnvironmentalCorrection.IsSignificant)
            {
                SensorVector unscaledMC = this.EnvironmentalCorrection.GetUnscaledMeasuredCenter(measuredCenter);

                dist = unscaledMC.Distance;
                dir = setup.Transform(unscaledMC.Direction);
            }
            else
            {
                dist = measuredCenter.Distance;
                dir = setup.Transform(measuredCenter.Direction);
            }

            // The upside-down flip only applies when the setup is level, with both Phi and Omega
            // under .001. On a tilted setup the direction is used as transformed, even if
            // upsideDown is true.
            if ((Math.Abs(setup.Phi) < .001) && (Math.Abs(setup.Omega) < .001))
                if (upsideDown)
                    //On flat rotation by 180° is added
                    dir = new Direction(dir.Az + Math.PI, -dir.El);

            Vector toMeasuredPoint = Vector.FromDirDist(dir, dist);

            // Ground height is the instrument height plus the measured rise minus the target
            // height. Example: HeightOverPoint 1.5, Z 0.2, TotalHeight 1.3 gives 0.4.
            return Vector.FromXYZ(toMeasuredPoint.X, toMeasuredPoint.Y, setup.HeightOverPoint + toMeasuredPoint.Z - this.Target.TotalHeight);
        }

        /// <summary>
        /// This way you can calculate the SensorVectorToTargetGoundWithoutTransformation without setup but a defined HeightOverPoint, this is used for the checks inside CAA to use not the setups vector to the ground but the last setups vector to the ground
        /// </summary>
        public static SensorVector GetSensorVectorToTargetGround(double instrumentHeight, SensorVector measuredCenter, Target target, bool upsideDown)
        {
            if (measuredCenter == null || target == null)
                return null;
            // An upside-down mount reverses the sign of both heights. Example: instrument 1.5, Z
            // 0.2, target 1.3 gives -1.5 + 0.2 + 1.3 = 0.0, against 0.4 the right way up.
            if (upsideDown)
                return SensorVector.FromXYZ(measuredCenter.X, measuredCenter.Y, -instrumentHeight + measuredCenter.Z + target.TotalHeight);
            else
                return SensorVector.FromXYZ(measuredCenter.X, measuredCenter.Y, instrumentHeight + measuredCenter.Z - target.TotalHeight);
        }
        

        private Coordinate UpdateOrCreateCoordinate(Setup setup, Coordinate coordinate, SensorVector measuredCenter)
        {
            // A face without a reading gets a null coordinate, which clears any earlier value.
            if (measuredCenter == null)
                return null;

            Coordinate stationPoint = setup.StationPoint.CurrentCoordinate;
            // The ground vector is added to the current station coordinate. It always uses the
            // scale factor and this result's UpsideDown setting.
            Vector stationToMeasuredPoint = stationPoint + GetVectorToTargetGround(setup, measuredCenter, true, this.UpsideDown);

            // The existing Id is reused so that a recalculated coordinate keeps its identity. A
            // new Guid is created only the first time. The timestamp is renewed on every call.
            Guid id;
            if (coordinate == null)
                id = Guid.NewGuid();
            else
                id = coordinate.Id;

            coordinate = new Coordinate(id, CoordinateType.Measured, stationToMeasuredPoint.Easting, stationToMeasuredPoint.Northing,
                stationToMeasuredPoint.Height, null, false, DateTime.Now);
            return coordinate;
        }

        public void ChangeTargetId(String newId)
        {
            // An unchanged id returns before the freeze check, so it is allowed on a frozen
            // result.
            if (newId == this.Target.Id)
                return;

            if (Freezed)
                throw new InvalidOperationException("This Result is already freezed");

            //super dirty but we have to do it this way because we do not want to change the target, because it may still be referenced by other results
            Target.Id = newId;
            // Name is kept equal to the target id.
            Name = newId;
        }


        public void ChangeTargetHeight(Setup setup, Double newTargetHeight)
        {
            // The freeze check comes before the height is written, so a frozen result never
            // changes its target.
            if (Freezed)
                throw new InvalidOperationException("This Result is already freezed");

            //super dirty but we have to do it this way because we do not want to change the target, because it may still be referenced by other results
            this.Target.Height = newTargetHeight;
            // This recomputes the coordinates so they reflect the new height.
            UpdateCenterCoordinates(setup);
        }

        public void RecalculateCenterCoordinates(Setup newSetup)
        {
            // The freeze check lives in UpdateCenterCoordinates, so this throws on a frozen
            // result.
            UpdateCenterCoordinates(newSetup);
        }

        #endregion

        private void OnPropertyChanged(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }


        public override string Type
        {
            get { return "Target"; }
        }

        public bool HasCamOriNamePrefix
        {
            get
            {
                return Name.StartsWith(CamOriNamePrefix);
            }
        }
    }
}
