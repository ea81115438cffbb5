namespace Alrinor.Scanning.Data
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A station containing a setup, optimum backsight, optimum foresight and optional sideshot data from on station 
    /// </summary>
    public class TraverseStation : ITraverseStation
    {
        #region Constructors

        /// <summary>
        /// Only the index, the two flags and the setup are fixed here. The lists, the foresight and
        /// the scan results stay unassigned until a caller sets them, so NoBacksights throws a
        /// NullReferenceException while Backsights is still null.
        /// </summary>
        public TraverseStation(int stationIndex, Setup setup, bool isLastStation, bool isTraverseControlPoint)
        {
            // These four assignments do not depend on each other, so their order has no effect.
            // Nothing here stops a station from being both the last station and a traverse control
            // point.
            this.IsTraverseControlPoint = isTraverseControlPoint;
            // The index is stored as given, with no range or uniqueness check.
            this.StationIndex = stationIndex;
            this.IsLastStation = isLastStation;
            // Setup cannot be replaced after construction. StationPoint and UserDefinedOrientation
            // are read from it on each access rather than copied here, so they reflect whatever
            // Setup holds at that moment.
            this.Setup = setup;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// the leveled coordinates of the Tracker
        /// </summary>
        public Setup Setup { get; private set; }

        /// <summary>
        /// Gets the index of the station.
        /// </summary>
        /// <value>The index of the station.</value>
        public int StationIndex { get; private set; }

        /// <summary>
        /// Gets the number of backsights being observed at this station
        /// </summary>
        /// <value>The no backsights.</value>
        public int NoBacksights { get { return this.Backsights.Count; } }

        /// <summary>
        /// Gets a value indicating whether this instance is the last 
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is last station; otherwise, <c>false</c>.
        /// </value>
        public bool IsLastStation { get; private set; }

        /// <summary>
        /// Indicates that this is a traverse control point from which a total station would operate to complete the job
        /// and this station would be required in any following resection operations
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is traverse control point; otherwise, <c>false</c>.
        /// </value>
        public bool IsTraverseControlPoint { get; private set; }

        /// <summary>
        /// Gets the station point.  This is taken from the Setup data
        /// </summary>
        /// <value>The station point.</value>
        public Point StationPoint { get { return this.Setup.StationPoint; } }

        /// <summary>
        /// Gets or sets the backsights.
        /// </summary>
        /// <value>The backsights.</value>
        public List<Point> Backsights { get; set; }

        /// <summary>
        /// Gets or sets the best foresight for this station
        /// </summary>
        /// <value>The foresight.</value>
        public Point Foresight { get; set; }

        /// <summary>
        /// Gets or sets the sideshots.
        /// </summary>
        /// <value>The sideshots.</value>
        public List<Point> Sideshots { get; set; }

        /// <summary>
        /// Gets the user defined orientation - this is set through the wizard from an angle and stored in the step data
        /// </summary>
        /// <value>The user defined orientation.</value>
        public double UserDefinedOrientation { get { return this.Setup.UserDefinedOrientation; } }

        /// <summary>
        /// Gets or sets the result of the backsight process.  This can only be done once the station solutioin
        /// is complete
        /// </summary>
        /// <value>The backsight results.</value>
        public List<Backsight> BacksightResults { get; set; }

        /// <summary>
        /// Gets the foresight scan.  This is the entire result from the staricsl scanning algorithm
        /// for this preferred foresight
        /// </summary>
        /// <value>The foresight scan.</value>
        public TargetScanResult ForesightScan { get; set; }

        /// <summary>
        /// Gets the sideshot scans. There could be multiple sides 
        /// </summary>
        /// <value>The sideshot scans.</value>
        public List<TargetScanResult> SideshotScans { get; set; }

        #endregion
    }
}
