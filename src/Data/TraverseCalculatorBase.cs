using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    ///     A <see cref="TraverseCalculatorBase" /> calculates the adjusted coordinate results for all points
    ///     collected in a Traverse
    /// </summary>
    public abstract class TraverseCalculatorBase : ITraverseCalculator
    {
        /// <summary>
        /// One trace source named "TraverseCalculator" is shared by all calculators; every point
        /// logged during adjustment goes to it at Verbose level.
        /// </summary>
        private static TraceSource _traceSource = new TraceSource("TraverseCalculator");

        #region Properties and members

        /// <summary>
        ///     A <see cref="SortedList{T,Y}" /> of all stations associated with the Traverse
        /// </summary>
        protected SortedList<int, ITraverseStation> _stations;

        /// <summary>
        ///     Initialize the traverse stations based on traverse information in the current job file
        /// </summary>
        protected abstract void InitializeTraverseStations();

        /// <summary>
        ///     Gets the traverse station .
        /// </summary>
        /// <value>The traverse station.</value>
        public SortedList<int, ITraverseStation> Stations
        {
            get
            {
                // The station list is built lazily on first read, so a derived class must assign
                // _stations inside InitializeTraverseStations or every read will call it again.
                if (_stations == null)
                {
                    InitializeTraverseStations();
                }
                return _stations;
            }
        }

        /// <summary>
        /// The traverse for which this object will compute values.
        /// </summary>
        protected virtual Traverse Traverse { get; set; }

        protected abstract void StoreTraverseStations();

        #endregion

        #region Adjustment and Closure

        /// <summary>
        /// Adjust this traverse by setting the adjusted coordinate for all stations
        /// </summary>
        public virtual void Adjust()
        {
            // Set using distance rule.

            // Calculate the adjusted coordinates for all stations in this traverse
            double adjustedTraverseDistance = 0.0;
            // Adjusted positions are computed once, before any station point gets its new
            // coordinate, so later stations are not derived from coordinates this loop has already
            // moved.
            Vector[] adjustedCoordinates = GetTraverseStationVectors();

            Point previousStation = null;
            // Stations is read by index as key, so the keys must run 0..Count-1 with no gaps; a
            // missing key throws KeyNotFoundException.
            for (int ii = 0; ii < Stations.Count; ii++)
            {
                ITraverseStation thisStation = Stations[ii];
                Point pp = Stations[ii].StationPoint;

                // Calculate how much this adjustment is changing the station position
                Vector delta = adjustedCoordinates[ii] - (Vector)pp.CurrentCoordinate;
                TraceState(pp, TraverseState.Closed);

                // Set the new coordinate on the station point
                pp.AddCoordinate(CoordinateType.TraverseCalculated, adjustedCoordinates[ii], "", "");
                TraceState(pp, TraverseState.Adjusted);

                if (previousStation != null)
                {
                    // Measured between the newly adjusted coordinates, so AdjustedDistance
                    // describes the adjusted path, not the measured one.
                    Vector delta2 = pp.CurrentCoordinate - previousStation.CurrentCoordinate;
                    adjustedTraverseDistance += delta2.Distance;
                }

                // For the last station
                if (thisStation.IsLastStation && thisStation.Foresight != null)
                {
                    Log(thisStation.Foresight.Name, thisStation.ForesightScan.Center, TraverseState.Closed);

                    Vector foresight = null;
                    // A foresight onto a control point keeps its known coordinate; only a
                    // foresight onto an unknown point is moved by the closing error.
                    if (!thisStation.IsTraverseControlPoint)
                    {
                        // if this is not a control point then adjust the foresight by the closing error, using the rule of compass
                        foresight = thisStation.ForesightScan.Center + Traverse.ClosingError;
                    }
                    else if (IsClosedLoopTraverse())
                    {
                        // Add the distance across the loop to the adjusted distance
                        Vector diff = thisStation.Foresight.CurrentCoordinate - pp.CurrentCoordinate;
                        // A closed loop also counts the closing leg from the last station back to
                        // the start.
                        adjustedTraverseDistance += diff.Distance;
                    }

                    if (foresight != null)
                    {
                        thisStation.Foresight.AddCoordinate(CoordinateType.TraverseCalculated, foresight, "", "");
                    }
                    TraceState(thisStation.Foresight, TraverseState.Adjusted);
                }

                previousStation = pp;

                // finally adjust the sideshots using the same delta as the main station
                foreach (Point ss in thisStation.Sideshots)
                {
                    TraceState(ss, TraverseState.Closed);

                    // Each sideshot moves by exactly the same vector as its station, so its offset
                    // from the station is kept.
                    Vector adjustedSideshot = ss.CurrentCoordinate + delta;

                    ss.AddCoordinate(CoordinateType.TraverseCalculated, adjustedSideshot, "", "");
                    TraceState(ss, TraverseState.Adjusted);
                }
            }

            // Set only after every station is done; Unadjust resets it to zero.
            Traverse.AdjustedDistance = adjustedTraverseDistance;
            Traverse.State = TraverseState.Adjusted;
        }

        /// <summary>
        /// Unadjust this traverse to restore the unadjusted coordinates for all stations
        /// </summary>
        public virtual void Unadjust()
        {
            for (int ii = 0; ii < Stations.Count; ii++)
            {
                ITraverseStation ts = Stations[ii];

                // Revert the station points
                ts.StationPoint.RevertToUnadjusted();

                // Adjust moves only a foresight that is no control point, so only that one has an
                // unadjusted version to go back to.
                if (ts.IsLastStation && ts.Foresight != null && !ts.IsTraverseControlPoint)
                {
                    ts.Foresight.RevertToUnadjusted();
                }
                foreach (Point point in ts.Sideshots)
                {
                    point.RevertToUnadjusted();
                }

                // This reset runs on every pass of the loop rather than once, so with no stations
                // the traverse state is left unchanged.
                Traverse.AdjustedDistance = 0.0;
                Traverse.State = TraverseState.Closed;
            }
        }

        /// <summary>
        /// Attempt to recalculate the traverse results
        /// </summary>
        /// <returns><c>true</c> if the recalculation was successful</returns>
        public bool RecalculateTraverseResults()
        {
            // An open traverse that cannot close yet has nothing to compute.
            if (Traverse.State == TraverseState.Open && !Traverse.CanClose())
            {
                return false;
            }

            // An adjusted traverse is reverted first so the results come from unadjusted
            // coordinates, then adjusted again with the new closing error.
            bool adjusted = Traverse.State == TraverseState.Adjusted;
            if (adjusted)
            {
                Unadjust();
            }

            CalculateTraverseResults();

            if (adjusted)
            {
                Adjust();
            }

            return true;
        }

        /// <summary>
        ///     Calculates the results for this traverse (distance, closing error and delta az)
        /// </summary>
        public void CalculateTraverseResults()
        {
            // DeltaAz must be set first: the control point error reads it through
            // GetAdjustedCoordinates, and NaN chooses the compass error instead.
            Traverse.DeltaAz = GetAzimuthDelta();
            Traverse.ClosingError = double.IsNaN(Traverse.DeltaAz)
                                        ? GetCompassError()
                                        : GetTraverseControlPointError();
            // Distance uses unadjusted coordinates, so it does not change when the traverse is
            // adjusted.
            Traverse.Distance = this.GetTotalTraverseDistance();
        }

        /// <summary>
        ///     Returns the horizontal error on the traverse; or the closing error when the given foresight is the callling
        ///     station's control point.
        /// </summary>
        /// <returns>Horizontal error in meters</returns>
        private Vector GetTraverseControlPointError()
        {
            Vector[] adjustedCoordinates = GetAdjustedCoordinates();

            // Version 3.5.2 excludes Foresight at control point for closed traverse during adjustment
            int length = IsClosedLoopTraverse() ? adjustedCoordinates.Length : adjustedCoordinates.Length - 1;

            // Each leg vector is subtracted, so the sum is the negative of the accumulated
            // measured path.
            Vector error = Vector.FromXYZ(0, 0, 0);
            for (int ii = 0; ii < length; ii++)
            {
                error -= adjustedCoordinates[ii];
            }

            if (IsClosedLoopTraverse())
            {
                // In a closed loop the legs should add to zero, so what is left over is the whole
                // error.
                return error;
            }

            // Correct for circle transforms
            return Stations[Stations.Count - 1].StationPoint.CurrentCoordinate
                   - Stations[0].StationPoint.CurrentCoordinate + error;
        }

        /// <summary>
        /// Returns the total distance traversed during this traverse
        /// </summary>
        /// <returns></returns>
        private double GetTotalTraverseDistance()
        {
            double dist = 0.0;
            for (int ii = 1; ii < Stations.Count; ii++)
            {
                Point thisPoint = Stations[ii].StationPoint;
                Point prevPoint = Stations[ii - 1].StationPoint;
                Vector delta = thisPoint.UnadjustedCoordinate - prevPoint.UnadjustedCoordinate;
                dist += delta.Distance;
            }

            // if this is a closed loop traverse, then we also have to add the distance to close the loop
            if (IsClosedLoopTraverse())
            {
                Vector delta = Stations[0].StationPoint.UnadjustedCoordinate -
                               Stations[this.Stations.Count - 1].StationPoint.UnadjustedCoordinate;
                dist += delta.Distance;
            }

            return dist;
        }

        /// <summary>
        /// Returns the compass error, in meters, closing the traverse on the last ForesightScan station
        /// </summary>
        /// <returns>Compass error, in meters</returns>
        private Vector GetCompassError()
        {
            ITraverseStation lastStation = Stations[Stations.Count - 1];
            // Needs at least two stations, otherwise the index is out of range.
            ITraverseStation prevStation = Stations[Stations.Count - 2];

            Vector error;
            if (lastStation.IsTraverseControlPoint)
            {
                error = lastStation.StationPoint.UnadjustedCoordinate -
                        prevStation.ForesightScan.Center;
            }
            else
            {
                error = lastStation.Foresight.UnadjustedCoordinate -
                        lastStation.ForesightScan.Center;
            }
            return error;
        }

        /// <summary>
        /// Calculates the delta azimuth on this traverse. Note that the traverse must have been closed on a control
        /// point for this calculation to return a valid result. DeltaAz will return NaN if the traverse did not close on
        /// a control point
        /// </summary>
        /// <returns>Traverse delta azimuth, in radians</returns>
        private double GetAzimuthDelta()
        {
            // Calculate based on last station
            int lastStation = Stations.Keys.Max();
            ITraverseStation station = Stations[lastStation];

            // Check to see if at control point and return NaN if not
            if (!station.IsTraverseControlPoint || station.Foresight == null)
            {
                // Without a closing control point and its foresight there is no known azimuth to
                // compare against.
                return double.NaN;
            }

            Vector cpLine = station.Foresight.CurrentCoordinate - station.StationPoint.CurrentCoordinate;
            Direction targetAzimuth = cpLine.Direction;
            double calculatedAzimuth = 0.0;

            for (int ii = 0; ii < Stations.Count; ii++)
            {
                // Get measured direction
                Vector measured = GetMeasuredDirection(ii, true);

                // Get orientation direction
                Vector orientation = GetOrientationDirection(ii);

                // Always add north on the first station since north is initialized to zero
                if (ii == 0)
                {
                    // On the first station this assignment replaces the zero start value; the
                    // delta below is still added on the same pass.
                    calculatedAzimuth = measured.Direction.Az - System.Math.PI;
                }

                // Otherwise calculate change in direction and add
                double delta = orientation.Direction.Az - measured.Direction.Az;
                // Each station turns by the angle from backsight to foresight; adding pi reverses
                // the back direction into the forward one.
                calculatedAzimuth += delta + Math.PI;
            }

            double expectedAzimuth = targetAzimuth.Az;

            // Modify to a meaningful number here
            // Since the direction is expressed in +/-pi, then we want to take the signed circle
            // on the azimuth returned here
            double lastCalculatedAz = Angle.FromRadian(calculatedAzimuth).SignedCircle.Radian;
            double calculatedDeltaAz = Angle.FromRadian(expectedAzimuth - lastCalculatedAz).SignedCircle.Radian;
            return calculatedDeltaAz;
        }

        /// <summary>
        /// Calculates the orientation of the traverse stations
        /// </summary>
        /// <param name="stationIndex">Index to station - the station number in the collection</param>
        /// <returns>A <see cref="Vector" /> with the orientation direction</returns>
        /// <exception cref="ArgumentOutOfRangeException">Index out of range</exception>
        private Vector GetOrientationDirection(int stationIndex)
        {
            ITraverseStation station = Stations[stationIndex];
            // The first and last stations measure from their own station point; the middle ones
            // chain from the previous foresight scan center.
            if (stationIndex == 0 || stationIndex == Stations.Count - 1)
            {
                // return the measured direction to the measured station
                return station.ForesightScan.Center - station.StationPoint.CurrentCoordinate;
            }

            // Get the station - 1
            ITraverseStation prevStation = Stations[stationIndex - 1];

            // Return the measured distance to the target station
            return station.ForesightScan.Center - prevStation.ForesightScan.Center;
        }

        /// <summary>
        /// Return the measured direction for this station and station number
        /// </summary>
        /// <param name="stationIndex">Index to station - the station number in the collection</param>
        /// <param name="measured">true return measured direction (even when station setup method is azimuth, false return orientation direction for azimuth method.</param>
        /// <returns>A <see cref="Vector" /> with the measured direction</returns>
        /// <exception cref="ArgumentOutOfRangeException">Index out of range</exception>
        private Vector GetMeasuredDirection(int stationIndex, bool measured = false)
        {
            ITraverseStation station = Stations[stationIndex];
            // Only the first backsight and first backsight result are used; an empty list throws.
            Coordinate center = measured
                                    ? station.BacksightResults[0].MeasuredCenter
                                    : station.Backsights[0].CurrentCoordinate;

            Coordinate target = (stationIndex == 0 || stationIndex == Stations.Count - 1)
                                    ? station.StationPoint.CurrentCoordinate
                                    : Stations[stationIndex - 1].ForesightScan.Center;

            return center - target;
        }

        /// <summary>
        /// Returns the number of stations to include in closure calculations. Includes the control point stations in these calculations
        /// </summary>
        /// <returns></returns>
        private int GetStationCount()
        {
            int count = Traverse.NoOfStations;

            // If the last station is a control point and has no foresight, then we don't need to count it
            int last = Stations.Keys.Max();
            // A closing control point with no foresight adds no leg, so it is left out of the
            // fraction denominators.
            if (Stations[last].IsTraverseControlPoint && Stations[last].Foresight == null)
            {
                count -= 1;
            }
            return count;
        }

        /// <summary>
        /// Checks if a traverse is a closed loop traverse   
        /// </summary>
        /// <returns><c>true</c> if this traverse was closed on the traverse's starting station; otherwise, <c>false</c></returns>
        protected bool IsClosedLoopTraverse()
        {
            int last = Stations.Keys.Max();
            ITraverseStation lastStation = Stations[last];
            if (!lastStation.IsTraverseControlPoint)
            {
                return false;
            }

            ITraverseStation firstStation = Stations[0];
            Point foresight = Stations[last].Foresight;

            // Check for non-existent foresight (likely blank control point)
            if (foresight == null)
            {
                return false;
            }

            // Check point name for traverse started and ended at same control point
            if (foresight.Name != firstStation.StationPoint.Name)
            {
                return false;
            }

            // Check station setup method for azimuth
            if (firstStation.Setup.Method != SetupMethod.SetAzimuth)
            {
                return false;
            }

            // Check to see if backsight of first station is to last station
            return firstStation.Backsights.Any(bs => bs.Name == lastStation.StationPoint.Name);
        }

        /// <summary>
        /// Returns the traverse station positions.
        /// </summary>
        /// <returns>An array of <see cref="Vector" /> of all the station vectors</returns>
        private Vector[] GetTraverseStationVectors()
        {
            int last = Stations.Keys.Max();
            ITraverseStation station = Stations[last];
            // The control point route is taken whenever the last station is a control point with a
            // foresight, even when the loop is open.
            if (station.IsTraverseControlPoint && station.Foresight != null)
            {
                return GetClosedLoopTraverseStationVectors();
            }

            return GetOpenLoopTraverseStationVectors();
        }

        /// <summary>
        /// Returns the unadjusted coordinates based on the current traverse
        /// </summary>
        /// <returns>
        /// An array of <see cref="Vector" /> of the adjusted positions for all traverse stations
        /// </returns>
        private Vector[] GetOpenLoopTraverseStationVectors()
        {
            // calculate using rule of compass
            Vector[] adjustedPositions = new Vector[Stations.Count];

            int stationCount = GetStationCount();
            for (int ii = 0; ii < Stations.Count; ii++)
            {
                // Proportional by station order rather than by distance: with 4 counted stations,
                // station 2 gets 2/4 = 0.5 of the closing error and station 0 gets none.
                double frac = ii / (double)stationCount;

                Vector error = Vector.FromXYZ(Traverse.ClosingError.X * frac,
                                              Traverse.ClosingError.Y * frac,
                                              Traverse.ClosingError.Z * frac);

                ITraverseStation station = Stations[ii];
                Point point = station.StationPoint;

                // The measured coordinates of the last traverse point, which was marked as control point, is stored in the "MeasuredCoordinates".
                // Not the CurrentCoordinate. This is for the control point correction.
                if (station.IsLastStation && station.IsTraverseControlPoint)
                {
                    adjustedPositions[ii] = point.LastMeasuredCoordinates + error;
                }
                else
                {
                    adjustedPositions[ii] = point.CurrentCoordinate + error;
                }
            }
            return adjustedPositions;
        }

        /// <summary>
        /// Returns the unadjusted coordinates based on the current traverse
        /// </summary>
        /// <returns>
        /// An array of <see cref="Vector" /> of the adjusted positions for all traverse stations
        /// </returns>
        private Vector[] GetClosedLoopTraverseStationVectors()
        {
            var points = GetAdjustedCoordinates();

            var closedPositions = new Vector[points.Length];
            // The first station is held fixed; each later station builds on the one before it.
            closedPositions[0] = (Vector)Stations[0].StationPoint.CurrentCoordinate;

            // calculate total adjusted distance
            var adjustedDistance = new double[points.Length];
            // Only a closed loop counts the wrap-around leg from the last station back to the
            // first.
            double totalDistance = IsClosedLoopTraverse() ? GetAdjustedDistance(0) : 0;
            for (int ii = 1; ii < points.Length; ii++)
            {
                adjustedDistance[ii] = GetAdjustedDistance(ii);
                totalDistance += adjustedDistance[ii];
            }

            // adjust the traverse around the compass
            for (int ii = 1; ii < points.Length; ii++)
            {
                // Each leg takes a share of the closing error by length: a 20 m leg out of 100 m
                // gets 0.2 of it. A total of zero gives NaN.
                double fraction = adjustedDistance[ii] / totalDistance;
                Vector error = fraction * Traverse.ClosingError;
                closedPositions[ii] = closedPositions[ii - 1] + points[ii - 1] + error;
            }

            return closedPositions;
        }

        /// <summary>
        /// Returns the adjusted traverse distance for the station at the staion index. If the staion
        /// index is greater than the number of traversee stations, then it will return the wrap-around
        /// </summary>
        /// <param name="index">The station index</param>
        /// <returns></returns>
        private double GetAdjustedDistance(int index)
        {
            int count = this.Stations.Count;

            int ii = index % count;
            // Adding count before the modulo keeps the result non-negative; with index 0 and count
            // 5, previous is 4.
            int previous = (index + count - 1)%count;

            Vector previousForesight = GetOrientationDirection(previous);
            Vector foresight = GetMeasuredDirection(ii, true);
            // The mean of the forward and back horizontal distances for the same leg.
            return (foresight.HorizontalDistance + previousForesight.HorizontalDistance) / 2;
        }

        /// <summary>
        /// Returns the adjusted traverse terms to plot the adjusted path. Values are defined:
        /// [0] - Station location
        /// [1] - Foresight Backsight delta vector
        /// </summary>
        /// <returns>An array of <see cref="Vector" /> arrays, where each array has 2 values describing how the traverse moved</returns>
        private Vector[] GetAdjustedCoordinates()
        {
            int stationCount = GetStationCount();
            Vector[] adjustedCoordinates = new Vector[Stations.Count];

            for (int ii = 0; ii < Stations.Count; ii++)
            {
                Coordinate center = GetCoordinateCenter(ii);
                // The azimuth correction grows along the traverse: with a DeltaAz of 0.01 rad over
                // 4 stations, station 0 turns by 0.0025 and station 3 by 0.01.
                double deltaAz = (ii + 1) * Traverse.DeltaAz / stationCount;

                Vector measured = Stations[ii].ForesightScan.Center - center;
                // The distance from ii+1 is the leg leaving station ii; on the last station it
                // wraps round to station 0.
                double horizontalDistance = GetAdjustedDistance(ii + 1);
                double azimuth = measured.Direction.Az + deltaAz;

                // Azimuth is measured from north, so the sine gives easting and the cosine gives
                // northing; the height is kept as measured.
                adjustedCoordinates[ii] = Vector.FromEastingNorthingHeight(
                    Math.Sin(azimuth) * horizontalDistance,
                    Math.Cos(azimuth) * horizontalDistance,
                    measured.Height);
            }

            return adjustedCoordinates;
        }

        private Coordinate GetCoordinateCenter(int stationIndex)
        {
            if (stationIndex == 0)
            {
                ITraverseStation station = Stations[stationIndex];
                return station.StationPoint.CurrentCoordinate;
            }

            // We use the foresight offset here
            ITraverseStation prevStation = Stations[stationIndex - 1];
            return prevStation.ForesightScan.Center;
        }

        #endregion Adjustment and Closure

        #region Log Helpers

        /// <summary>
        /// Log accpets point name and coordinates.
        /// </summary>
        /// <param name="name">The point name</param>
        /// <param name="coordinate">The coordinates of the point</param>
        /// <param name="state">Adjusted or other state</param>
        private static void Log(string name, Coordinate coordinate, TraverseState state)
        {
            string adjusted = state == TraverseState.Adjusted ? "Adjusted" : "Unadjusted";
            _traceSource.TraceEvent(TraceEventType.Verbose, 1,
                "Point: {0} {1} Coordinates: Easting = {2:0.000}, Northing = {3:0.000}, Height = {4:0.000}. {5}", name,
                adjusted, coordinate.Easting, coordinate.Northing, coordinate.Height, coordinate.CoordinateType);
        }

        /// <summary>
        /// Debug helper for tracking point coordinates throughout state updates. Use like this:
        /// TraceState(Stations[ii].StationPoint, TraverseState.Closed);
        /// </summary>
        /// <param name="point"></param>
        /// <param name="state"></param>
        private static void TraceState(Point point, TraverseState state)
        {
            Log(point.Name, point.CurrentCoordinate, state);
        }

        #endregion
    }
}
