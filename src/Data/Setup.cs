/*
 * Models one instrument station: a station point, the instrument height above it, and three
 * rotation angles (Omega, Phi and Kappa, with Kappa stored in Orientation). It converts
 * directions, vectors and scan windows between project coordinates (Direction, Vector, HxWindow)
 * and the sensor frame (SensorDirection, SensorVector, SensorWindow). The Calculate methods derive
 * the orientation, and for resection also the station coordinate, from backsight scan results.
 * Each one then calls UpdateCenterCoordinates(this) on those results, so it must run only after
 * the new angles are stored. Resection is delegated to the static ResectionCalculator, which must
 * be assigned first. Two setups are equal when their Ids match.
 */
namespace Alrinor.Scanning.Data
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using Alrinor.Scanning.Control;
    using Matrix = Alrinor.Scanning.Mathematics.Matrix;
    using System.Runtime.CompilerServices;
    using MathVector = Alrinor.Scanning.Mathematics.Vector;

    /// <summary>
    /// Only [DataMember] properties are serialized, so the derived Kappa and Quaternion values are
    /// rebuilt from stored fields after a round trip.
    /// </summary>
    [DataContract]
    public class Setup
    {
        /// <summary>
        /// Shared by every Setup in the process. CalculateResection throws
        /// InvalidOperationException while it is null. It receives the accepted sensor vectors,
        /// their matching coordinates, the 6-parameter flag and the face flag, and returns the
        /// station coordinate plus Kappa, Omega and Phi.
        /// </summary>
        public static CalculateResectionHandler ResectionCalculator;

        // -------------------------------------------------------------------------------------------------
        // Constructors
        // -------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Setup(
            string name, 
            SetupMethod method, 
            Point stationPoint, 
            string instrumentSerialNo, 
            string instrumentType, 
            string instrumentFirmware, 
            double heightOverPoint = 0.0,
            double orientation = 0.0, 
            double omega = 0.0, 
            double phi = 0.0,
            GpsPosition lastGpsPosition = null)
        {
            // Checked before anything else, because the next steps change the passed point.
            if (stationPoint == null)
            {
                throw new ArgumentNullException("stationPoint");
            }

            // A fresh Id per new setup; Equals and GetHashCode rely only on this value.
            this.Id = Guid.NewGuid();

            // These two calls change the caller's Point object itself, so the point stays marked
            // as a station point outside this setup too.
            stationPoint.IsStationPoint = true;
            stationPoint.ChangeToControlPoint();
            this.ProjectId = stationPoint.ProjectId;
            this.Name = name;
            this.StationPoint = stationPoint;
            this.HeightOverPoint = heightOverPoint;
            this.Orientation = orientation;
            this.Omega = omega;
            this.Phi = phi;

            this.Method = method;
            // NaN marks "no user azimuth given yet"; only CalculateSetAz assigns a real value.
            this.UserDefinedOrientation = Double.NaN;

            this.TimeStamp = DateTime.Now;

            // Null instrument strings become empty strings, so readers of these properties do not
            // need null checks.
            this.InstrumentSerialNr = instrumentSerialNo ?? "";
            this.InstrumentType = instrumentType ?? "";
            this.InstrumentFirmware = instrumentFirmware ?? "";

            // The GPS position is kept only for GpsBase setups; for any other method the property
            // stays null even when a value is passed.
            if (method == SetupMethod.GpsBase)
            {
                this.LastGpsPosition = lastGpsPosition;
            }

            this.ModificationIndex = 0;
        }

        /// <summary>
        /// Rebuilds a stored setup with all values taken as given. Unlike the other constructor, it
        /// does not null-check the station point or mark it as a station point. It is also the only
        /// constructor that sets CheckBackSightIndex and the thresholds; the other leaves them at
        /// 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Setup(
            Guid id, 
            DateTime timeStamp, 
            Guid projectId,
            string instrumentSerialNo, string instrumentType, string instrumentFirmware,
            string name, SetupMethod method, Point stationPoint,
            double orientation, double omega, double phi,
            double heightOverPoint, double userDefinedOrientation,
            int checkBackSightIndex,
            double thresholdPosition, double thresholdHeight, double thresholdOrientation,
            GpsPosition lastGpsPosition,
            uint modificationIndex = 0,
            Guid thumbnailId = default(Guid))
        {
            // Keeping the stored Id makes the rebuilt object equal to any earlier instance of the
            // same setup.
            this.Id = id;
            this.ProjectId = projectId;
            
            this.InstrumentSerialNr = instrumentSerialNo ?? "";
            this.InstrumentType = instrumentType ?? "";

            this.Name = name;
            this.Method = method;
            this.StationPoint = stationPoint;
            this.Orientation = orientation;
            this.Omega = omega;
            this.Phi = phi;
            this.HeightOverPoint = heightOverPoint;
            this.TimeStamp = timeStamp;
            this.UserDefinedOrientation = userDefinedOrientation;
            this.CheckBackSightIndex = checkBackSightIndex;
            this.ThresholdPosition = thresholdPosition;
            this.ThresholdHeight = thresholdHeight;
            this.ThresholdOrientation = thresholdOrientation;
            this.InstrumentFirmware = instrumentFirmware ?? "";
            // Here the GPS position is stored whatever the method is, unlike in the first
            // constructor.
            this.LastGpsPosition = lastGpsPosition;
            this.ModificationIndex = modificationIndex;
            this.ThumbnailId = thumbnailId;
        }

        // -------------------------------------------------------------------------------------------------
        // Properties
        // -------------------------------------------------------------------------------------------------
        [DataMember]
        public System.Guid Id { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        [DataMember]
        public string InstrumentSerialNr { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        [DataMember]
        public string InstrumentType { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        [DataMember]
        public string InstrumentFirmware { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        [DataMember]
        public Guid ProjectId { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        [DataMember]
        public System.DateTime TimeStamp { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        [DataMember]
        public string Name { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        [DataMember]
        public SetupMethod Method { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
      
        /// <summary>
        /// Holds the Kappa rotation angle. The Calculate methods fill it from azimuth differences,
        /// in the same angular unit as the azimuths they use.
        /// </summary>
        [DataMember]
        public double Orientation { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /** our current kappa is located in the Orientation property, not well... **/
        public double Kappa { [MethodImpl(MethodImplOptions.NoInlining)]get { return this.Orientation; } }

        [DataMember]
        public double Omega { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        [DataMember]
        public double Phi { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// CalculateResection passes this height to TargetScanResult.GetSensorVectorToTargetGround,
        /// so it must be set before a resection is calculated.
        /// </summary>
        [DataMember]
        public double HeightOverPoint { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        [DataMember]
        public Point StationPoint { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// Stays NaN unless CalculateSetAz has run; the other Calculate methods leave it untouched.
        /// </summary>
        [DataMember]
        public double UserDefinedOrientation { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]internal set; }

        [DataMember]
        public int CheckBackSightIndex { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        [DataMember]
        public double ThresholdPosition { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        [DataMember]
        public double ThresholdHeight { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        [DataMember]
        public double ThresholdOrientation { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Recomputed from the current angles on every read, so it always follows the latest
        /// Orientation, Omega and Phi.
        /// </summary>
        public double[] Quaternion { [MethodImpl(MethodImplOptions.NoInlining)]get { return (double[])Alrinor.Scanning.Mathematics.Quaternion.FromRotationMatrix(this.GetRotationMatrix()); } }
        
        /// <summary>
        /// The internal setter limits changes to this assembly; both constructors start it at 0
        /// unless a stored value is given.
        /// </summary>
        [DataMember]
        public uint ModificationIndex { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]internal set; }

        [DataMember]
        public GpsPosition LastGpsPosition { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        [DataMember]
        public System.Guid ThumbnailId { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        // -------------------------------------------------------------------------------------------------
        // Methods
        // -------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Matrix GetRotationMatrix()
        {
            // The angle order Omega, Phi, Kappa is the same one used by every Transform method, so
            // this matrix matches them.
            MathVector rotations = MathVector.FromValues(this.Omega, this.Phi, this.Kappa);
            Matrix rotationMatrix = Matrix.RotationMatrixFromEulerAngles(rotations);
            return rotationMatrix;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SensorDirection Transform(Direction direction)
        {
            if (direction == null)
            {
                throw new ArgumentNullException("direction");
            }

            // Fast path for an untilted instrument: only the azimuth offset applies. Example:
            // project azimuth 2.0 with Orientation 0.5 gives sensor azimuth 1.5, and elevation is
            // unchanged. The test is exact, so any nonzero tilt, including Phi = pi for
            // upside-down use, takes the matrix path.
            if (Omega == 0 && Phi == 0)
            {
                double az = direction.Az - this.Orientation;
                double el = direction.El;
                return new SensorDirection(az, el);
            }
            else
            {
                // A unit-length vector is used because only the direction is needed from the
                // result.
                Vector vector = Vector.FromAzElDist(direction.Az, direction.El, 1);
                // The transpose of a rotation matrix is its inverse, so this maps project axes to
                // sensor axes, which is the opposite of the matrix used in
                // Transform(SensorDirection).
                Matrix rotationMatrix = Matrix.RotationMatrixFromEulerAngles(MathVector.FromValues(this.Omega, this.Phi, this.Kappa)).Transpose();

                MathVector vec = MathVector.FromValues(vector.X, vector.Y, vector.Z);
                MathVector retVector = rotationMatrix * vec;

                // The math vector's components are read at indices 1 to 3, so its indexing starts
                // at 1.
                SensorVector sensorResult = SensorVector.FromXYZ(retVector[1], retVector[2], retVector[3]);
                return sensorResult.Direction;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SensorVector Transform(Vector vector)
        {
            // A null vector and a vector with zero or negative distance are both rejected with
            // ArgumentNullException.
            if (vector == null || vector.Distance <= 0)
            {
                throw new ArgumentNullException("vector");
            }

            Matrix rotationMatrix = Matrix.RotationMatrixFromEulerAngles(MathVector.FromValues(this.Omega, this.Phi, this.Kappa)).Transpose();
            // The translation is the station point's easting, northing and height; HeightOverPoint
            // is not added here.
            MathVector translation = MathVector.FromValues(this.StationPoint.Easting, this.StationPoint.Northing, this.StationPoint.Height);

            MathVector vec = MathVector.FromValues(vector.X, vector.Y, vector.Z);
            // Translate first, then rotate: the exact inverse of Transform(SensorVector). Example:
            // with no rotation and the station at (100, 200, 10), the point (103, 204, 10) becomes
            // sensor vector (3, 4, 0).
            MathVector retVector = rotationMatrix * (vec - translation);

            SensorVector sensorResult = SensorVector.FromXYZ(retVector[1], retVector[2], retVector[3]);
            return sensorResult;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Direction Transform(SensorDirection direction)
        {
            if (direction == null)
            {
                throw new ArgumentNullException("direction");
            }

            if (Omega == 0 && Phi == 0)
            {
                // The inverse of the fast path in Transform(Direction): sensor azimuth 1.5 plus
                // Orientation 0.5 gives project azimuth 2.0.
                double az = direction.Az + this.Orientation;
                double el = direction.El;
                return new Direction(az, el);
            }
            else
            {
                SensorVector vector = SensorVector.FromAzElDist(direction.Az, direction.El, 1);
                // The matrix is not transposed here, so it maps sensor axes to project axes.
                Matrix rotationMatrix = Matrix.RotationMatrixFromEulerAngles(MathVector.FromValues(this.Omega, this.Phi, this.Kappa));
                
                MathVector vec = MathVector.FromValues(vector.X, vector.Y, vector.Z);
                MathVector retVector = rotationMatrix * vec;

                var resultVector = Vector.FromXYZ(retVector[1], retVector[2], retVector[3]);
                return resultVector.Direction;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Vector Transform(SensorVector vector)
        {
            if (vector == null || vector.Distance <= 0)
            {
                throw new ArgumentNullException("vector");
            }

            Matrix rotationMatrix = Matrix.RotationMatrixFromEulerAngles(MathVector.FromValues(this.Omega, this.Phi, this.Kappa));
            MathVector translation = MathVector.FromValues(this.StationPoint.Easting, this.StationPoint.Northing, this.StationPoint.Height);

            MathVector vec = MathVector.FromValues(vector.X, vector.Y, vector.Z);
            // Rotate first, then add the station position, which undoes Transform(Vector); a round
            // trip returns the input up to rounding.
            MathVector retVector = rotationMatrix * vec + translation;

            Vector result = Vector.FromXYZ(retVector[1], retVector[2], retVector[3]);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SensorWindow Transform(HxWindow window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            // Only the center direction is rotated. DeltaAz and DeltaEl are copied unchanged, so a
            // tilted setup keeps the window's angular size while moving its center.
            SensorDirection centralVector = this.Transform(window.Center);
            return new SensorWindow(centralVector, window.DeltaAz, window.DeltaEl);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HxWindow Transform(SensorWindow window)
        {
            if (window == null)
            {
                throw new ArgumentNullException("window");
            }

            // Mirrors Transform(HxWindow): the center is mapped back to project axes and the
            // extents are copied as they are.
            var cVector = this.Transform(window.Center);
            return new HxWindow(cVector, window.DeltaAz, window.DeltaEl);
        }
        
        // -------------------------------------------------------------------------------------------------
        // Helpers
        // -------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void CalculateSetAz(TargetScanResult backsightScanResult, double userDefinedOrientation)
        {
            if (backsightScanResult == null)
            {
                throw new ArgumentNullException("backsightScanResult");
            }

            // The scan result must have been recorded under this setup's Id.
            if (backsightScanResult.SetupId != this.Id)
            {
                throw new ArgumentException("backSightScanResult does not belond to this setup");
            }

            this.UserDefinedOrientation = userDefinedOrientation;
            // The orientation is the offset from measured to user azimuth. Example: user 1.5 and
            // measured 0.4 give Orientation 1.1. Upside down (Phi = pi) mirrors the azimuth, so the
            // user azimuth is negated as in the known-backsight calculation.
            this.Orientation = (backsightScanResult.UpsideDown ? -userDefinedOrientation : userDefinedOrientation) - (backsightScanResult.MeasuredCenter.Direction.Az);
            // Upside-down use is modelled as a half-turn in Phi. Omega keeps its previous value.
            this.Phi = backsightScanResult.UpsideDown ? Math.PI : 0.0;
            this.Method = SetupMethod.SetAzimuth;

            // update scan vectors
            backsightScanResult.UpdateCenterCoordinates(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void CalculateCheckBacksight(TargetScanResult backsightScanResult, Coordinate backsightCoordinates)
        {
            // A check backsight reuses the known-backsight calculation with a single target and
            // records its own method value.
            const SetupMethod method = SetupMethod.CheckBacksight;
            
            TargetScanResult[] backsightScanResults = { backsightScanResult };
            // Passing null flags is allowed here because the private overload turns null into {
            // true } for a one-element array.
            this.CalculateKnownBacksight(method, backsightScanResults, new Coordinate[] { backsightCoordinates }, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void CalculateKnownBacksight(TargetScanResult[] backsightScanResults, Coordinate[] backsightCoordinates, bool[] useForCalculation = null)
        {
            this.CalculateKnownBacksight(SetupMethod.KnownBacksight, backsightScanResults, backsightCoordinates, useForCalculation);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CalculateKnownBacksight(SetupMethod method, TargetScanResult[] backsightScanResults, Coordinate[] backsightCoordinates, bool[] useForCalculation)
        {
            // Only the two backsight methods are accepted, since the method value is stored in
            // Method below.
            if (method != SetupMethod.CheckBacksight && method != SetupMethod.KnownBacksight)
            {
                throw new ArgumentException("method");
            }

            if (backsightScanResults == null)
            {
                throw new ArgumentNullException("backsightScanResults");
            }
            if (backsightCoordinates == null)
            {
                throw new ArgumentNullException("backsightCoordinates");
            }
            // Flags may be omitted only for a single backsight, which is then used; with more
            // results, null flags throw.
            if (useForCalculation == null)
            {
                if(backsightScanResults.Length == 1)
                {
                    useForCalculation = new [] {true};
                }
                else
                {
                    throw new ArgumentNullException("useForCalculation");
                }
            }
            // All three arrays are matched by index, so their lengths must be equal.
            if (backsightScanResults.Length != backsightCoordinates.Length)
            {
                throw new ArgumentException("backsightCoordinates");
            }
            if (backsightScanResults.Length != useForCalculation.Length)
            {
                throw new ArgumentException("useForCalculation");
            }

            // The face of the first result decides the sign for every target, and also sets Phi
            // below.
            double azimuthSign = backsightScanResults[0].UpsideDown ? -1.0 : 1.0;
           
            List<double> deltaAzList = new List<double>();
            for(int i = 0; i < backsightScanResults.Length; i++)
            {
                // Unflagged targets add nothing to the average, but they are still updated at the
                // end.
                if (useForCalculation[i])
                {
                    var backsightScanResult = backsightScanResults[i];

                    Vector vecStationPointToBacksight = backsightCoordinates[i] - this.StationPoint.CurrentCoordinate;
                    // A target almost straight above or below the station (less than 0.001 apart
                    // horizontally) has no usable azimuth, so the whole calculation fails.
                    if (Math.Abs(vecStationPointToBacksight.HorizontalDistance) < 0.001)
                    {
                        throw new ArgumentException("BackSight Coordinate has the same x/y values like station point");
                    }

                    var desiredAz = azimuthSign * vecStationPointToBacksight.Direction.Az;
                    // The offset between the azimuth the target should have and the azimuth that
                    // was measured. Example: desired 1.2 and measured 0.9 give 0.3.
                    var deltaAz = desiredAz - (backsightScanResult.MeasuredCenter.Direction.Az);
                    deltaAzList.Add(AngleHelper.ConvertToSignedRadian(deltaAz));
                }
            }
            
            // The mean of the used offsets. If no flag is true, the list is empty, and
            // Enumerable.Average then throws InvalidOperationException.
            this.Orientation = deltaAzList.Average(); // Orientation = Set Azimuth;
            this.Phi = backsightScanResults[0].UpsideDown ? Math.PI : 0.0;
            this.Method = method;

            // update scan vectors
            foreach(var brs in backsightScanResults)
            {
                brs.UpdateCenterCoordinates(this);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void CalculateResection(TargetScanResult[] backsightScanResults, Coordinate[] backsightCoordinates, bool[] useForCalculation, bool use6ParameterMethod)
        {
            // Checked first, so no arguments are examined and no state changes without a
            // calculator.
            if (ResectionCalculator == null)
            {
                throw new InvalidOperationException("CalculateResectionHandler has to point to a calculation function");
            }

            if (backsightScanResults == null)
            {
                throw new ArgumentNullException("backsightScanResults");
            }
            if (backsightCoordinates == null)
            {
                throw new ArgumentNullException("backsightCoordinates");
            }
            if (useForCalculation == null)
            {
                throw new ArgumentNullException("useForCalculation");
            }
            if (backsightScanResults.Length != backsightCoordinates.Length)
            {
                throw new ArgumentException("backsightCoordinates");
            }
            if (backsightScanResults.Length != useForCalculation.Length)
            {
                throw new ArgumentException("useForCalculation");
            }

            List<SensorVector> sensorVectors = new List<SensorVector>();
            List<Coordinate> coordinates = new List<Coordinate>();

            for (int i = 0; i < backsightScanResults.Length; i++)
            {
                // Once ten vectors are accepted, every remaining flag is set to false. This
                // changes the caller's array, and skipped or null entries do not count toward the
                // ten.
                if(sensorVectors.Count >= 10)
                {
                    // Ensure maximum amount of ten targets for resection
                    useForCalculation[i] = false;
                }

                if (useForCalculation[i])
                {
                    Coordinate coord = backsightCoordinates[i];
                    TargetScanResult scanResult = backsightScanResults[i];

                    // A pair with a null coordinate or a null scan result is skipped without an
                    // error.
                    if (coord != null
                        && scanResult != null)
                    {
                        // The measured center is reduced to the target's ground point using the
                        // instrument height and target data. A null result leaves that pair out,
                        // so coordinates and sensorVectors always stay aligned by index.
                        var sensorVector = TargetScanResult.GetSensorVectorToTargetGround(this.HeightOverPoint, scanResult.MeasuredCenter, scanResult.Target, scanResult.UpsideDown);
                        if (sensorVector != null)
                        {
                            coordinates.Add(coord);
                            sensorVectors.Add(sensorVector);
                        }
                    }
                }
            }

            // Method is set before the count check, so a failed resection still changes Method
            // while position and angles stay as they were.
            this.Method = (use6ParameterMethod ? SetupMethod.Resection6Parameter : SetupMethod.Resection);

            var allVectors = sensorVectors.Count;
            // At least two accepted targets are needed for the plain resection and three for the
            // 6-parameter one. Example: three flagged targets, one with a null coordinate, give
            // two, which is enough only for the plain method.
            if ((!use6ParameterMethod && allVectors < 2)
                || (use6ParameterMethod && allVectors < 3))
            {
                // Returns without calling the calculator or updating any scan result.
                return;
            }

            // The face passed to the calculator comes from the first non-null result, even if that
            // result was not used.
            CalcResectionResult result = ResectionCalculator(sensorVectors.ToArray(), coordinates.ToArray(), use6ParameterMethod, backsightScanResults.First(r => r != null).UpsideDown);

            // The entry enumerated last in the station point's coordinate collection is replaced
            // in place under its key.
            var coordinate = this.StationPoint._Coordinates.Last();
            Coordinate oldCoord = coordinate.Value;
            Int32 coordInd = coordinate.Key;
            // The new coordinate keeps the old Id, is typed SetupCalculated, carries the
            // calculated sigma and is stamped with the current local time.
            Coordinate newCoord = new Coordinate(oldCoord.Id, CoordinateType.SetupCalculated, result.Coordinate.Easting, result.Coordinate.Northing, result.Coordinate.Height, 
                                                 result.Coordinate.Sigma, false, DateTime.Now);
            this.StationPoint._Coordinates[coordInd] = newCoord;

            // The calculator's Kappa goes into Orientation, which is where this class stores
            // Kappa.
            this.Orientation = result.Kappa;
            this.Omega = result.Omega;
            this.Phi = result.Phi;

            // update scan vectors
            foreach (var brs in backsightScanResults)
            {
                // Null results are skipped here, because the array may contain nulls that were
                // skipped during collection.
                if (brs != null)
                {
                    brs.UpdateCenterCoordinates(this);
                }
            }
        }

        // -------------------------------------------------------------------------------------------------
        // Base overrides
        // -------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Without a station point, the position and angle arguments are null, and
            // string.Format writes nothing for them. The azimuth and elevation are those of the
            // vector from the coordinate origin to the station point, not the instrument
            // orientation.
            var stationVector = this.StationPoint == null ? null : Vector.FromEastingNorthingHeight(this.StationPoint.Easting, this.StationPoint.Northing, this.StationPoint.Height);
            return string.Format("SP: '{0}',  X: '{1:0.000}', Y: '{2:0.000}', Z: '{3:0.000}', Az: '{4:0.000}', El: '{5:0.000}'", 
                this.Name, 
                this.StationPoint == null ? null : (object)this.StationPoint.Easting,
                this.StationPoint == null ? null : (object)this.StationPoint.Northing,
                this.StationPoint == null ? null : (object)this.StationPoint.Height,
                stationVector == null ? null : (object)stationVector.Direction.Az,
                stationVector == null ? null : (object)stationVector.Direction.El);
    }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            var objAsSetup = obj as Setup;
            if (objAsSetup == null)
            {
                return false;
            }

            // Only the Id is compared, so two setups with different angles but the same Id are
            // equal; GetHashCode uses the same Id to stay consistent.
            return this.Id == objAsSetup.Id;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }
}
