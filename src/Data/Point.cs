namespace Alrinor.Scanning.Data
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Management;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using Alrinor.Scanning;

    #endregion

    #region Public

    #region Point

    /// <summary>
    /// Represents a survey measurement point with versioned coordinates.
    /// </summary>
    [DebuggerDisplay("Name = {Name}, Easting = {Easting}, Northing = {Northing}, Height = {Height} ({CurrentCoordinate.CoordinateType})")]
    [DataContract]
    public class Point : INotifyPropertyChanged
    {
        #region Operators

        /// <summary>
        /// Represents empty project point.
        /// </summary>
        public static Point EmptyControlPoint = new Point("", Guid.Empty, CoordinateType.None, 0, 0, 0)
                                                    {
                                                        IsControlPoint = true
                                                    };

        #endregion
        #region Fields / Indexers


        /// <summary>
        /// Backing variable for <see cref="Name"/>.
        /// </summary>
        [DataMember] 
        private string _Name;

        /// <summary>
        /// Returns collection of version numbers and their corresponding coordinates.
        /// </summary>
        [DataMember]
        internal readonly SortedList<Int32, Coordinate> _Coordinates = new SortedList<int, Coordinate>();
        
        /// <summary>
        /// Serialized, so the deleted flag is kept along with the point.
        /// </summary>
        [DataMember]
        private bool isDeleted;

        /// <summary>
        /// Gets the version number of unadjusted coordinates for this point, before the last traverse adjustment.
        /// </summary>
        /// <value>The current version.</value>
        [DataMember]
        public int UnadjustedVersion { get; set; }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Point"/> class.
        /// </summary>
        /// <param name="pointId">The ID.</param>
        /// <param name="pointName">Name of the point.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="isStationPoint">The station point flag.</param>
        /// <param name="timeStamp">The time stamp.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Point(Guid pointId, string pointName, Guid projectId, bool isStationPoint, DateTime timeStamp)
            : base()
        {
            // set point properties
            this.Id = pointId;
            // This constructor adds no coordinate and leaves CurrentVersion at 0, so
            // CurrentCoordinate and every property built on it throw until a coordinate is added.
            this.Name = pointName;
            this.ProjectId = projectId;
            this.IsStationPoint = isStationPoint;
            this.TimeStamp = timeStamp;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Point"/> class.
        /// </summary>
        /// <param name="pointName">Name of the point.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="coordinate">The coordinate.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Point(string pointName, Guid projectId, Coordinate coordinate)
            : base()
        {
            if (coordinate == null)
                throw new ArgumentNullException("coordinate");

            // Each point gets a fresh Id, so points with identical names and coordinates are still
            // distinct under Equals.
            this.Id = Guid.NewGuid();
            this.Name = pointName;
            this.ProjectId = projectId;
            // Local time, not UTC.
            this.TimeStamp = DateTime.Now;

            // Object initializers run after the constructor, so IsControlPoint is still false here
            // and a non-traverse first coordinate becomes version 1 and current.
            AddCoordinate(coordinate);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Point"/> class.
        /// </summary>
        /// <param name="pointName">Name of the point.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="versionType">Type of the version.</param>
        /// <param name="easting">The easting.</param>
        /// <param name="northing">The northing.</param>
        /// <param name="height">The height.</param>
        /// <param name="coordinateSystem">The coordinate system.</param>
        /// <param name="projection">The projection.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Point(string pointName, Guid projectId, CoordinateType versionType, double easting, double northing,
                     double height, string coordinateSystem = "", string projection = "")
            : this(pointName, projectId, Coordinate.FromEastingNorthingHeight(versionType, easting, northing, height, null, coordinateSystem, projection))
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="Point"/> class.
        /// </summary>
        /// <param name="pointName">Name of the point.</param>
        /// <param name="projectId">The project ID.</param>
        /// <param name="versionType">Type of the version.</param>
        /// <param name="vector">The vector.</param>
        /// <param name="coordinateSystem">The coordinate system.</param>
        /// <param name="projection">The projection.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Point(string pointName, Guid projectId, CoordinateType versionType, Vector vector,
                     string coordinateSystem = "", string projection = "")
            : this(pointName, projectId, Coordinate.FromEastingNorthingHeight(versionType, vector.Easting, vector.Northing, vector.Height, null, coordinateSystem, projection))
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a new coordinate the specified vector. A new version number is created for vector.
        /// </summary>
        /// <param name="newCoordinate">The vector.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int AddCoordinate(Coordinate newCoordinate)
        {
            if (newCoordinate == null)
                throw new ArgumentNullException("newCoordinate");
            
            // This runs before the traverse tolerance check, so a coordinate that Equals a stored
            // one throws even when it is traverse calculated. The comparison uses Coordinate's
            // default equality and scans every stored value.
            if (_Coordinates.ContainsValue(newCoordinate))
                throw new ArgumentException(String.Format("Coordinate already exists in point {0}", Name));

            // Keys are sorted and nothing here removes entries, so Max is the last key and version
            // numbers only grow: 1, 2, 3 and so on.
            var version = (_Coordinates.Count == 0 ? 1 : _Coordinates.Keys.Max() + 1);

            if (newCoordinate.CoordinateType == CoordinateType.TraverseCalculated)
            {
                int pos = GetTraverseCoordinateIndex(newCoordinate);

                // Versions start at 1 and GetTraverseCoordinateIndex returns -1 when there is no
                // match, so any positive value is the key of a stored traverse coordinate. That
                // version is made current again and the new coordinate is not added.
                if (pos > 0)
                {
                    version = pos;
                }
                else
                {
                    _Coordinates.Add(version, newCoordinate);
                }

                // A traverse calculated coordinate always turns the point into a control point,
                // and this assignment raises no IsControlPoint notification.
                IsControlPoint = true;
                // This must run before CurrentVersion is moved below, so UnadjustedVersion keeps
                // the version that was current before this traverse coordinate. In the example
                // above it becomes 1. When the matched version is already current, it is kept.
                if (version != CurrentVersion)
                    UnadjustedVersion = CurrentVersion;
            }
            else
            {
                _Coordinates.Add(version, newCoordinate);

                // A control point keeps its current coordinate: a later non-traverse coordinate is
                // stored under a new version but not made current, and no change is announced.
                // Example: version 1 Measured is current, a traverse coordinate becomes version 2
                // and current, then a new measurement is stored as version 3 while version 2 stays
                // current.
                if (IsControlPoint)
                    return version;
            }

            MakeCurrent(version);

            return version;
        }

        /// <summary>
        /// Adds a new coordinate vector. A new version number is created for vector.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="versionType">Type of the version.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Coordinate AddCoordinate(CoordinateType versionType, Vector vector, string coordinateSystem = "", string projection = "")
        {
            var coordinate = Coordinate.FromEastingNorthingHeight(versionType, vector.Easting, vector.Northing, vector.Height, null, coordinateSystem, projection);
            AddCoordinate(coordinate);
            // For a traverse coordinate that matches the last one, this instance is not stored;
            // the coordinate that was stored earlier becomes current instead.
            return coordinate;
        }

        /// <summary>
        /// Adds a new coordinate vector. A new version number is created for vector.
        /// </summary>
        /// <param name="versionType">Type of the version.</param>
        /// <param name="easting">The easting.</param>
        /// <param name="northing">The northing.</param>
        /// <param name="height">The height.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Coordinate AddCoordinate(CoordinateType versionType, double easting, double northing, double height,
                                        string coordinateSystem = "", string projection = "")
        {
            var coord = Coordinate.FromEastingNorthingHeight(versionType, easting, northing, height, null, coordinateSystem, projection);
            AddCoordinate(coord);
            // For a traverse coordinate that matches the last one, this instance is not stored;
            // the coordinate that was stored earlier becomes current instead.
            return coord;
        }

        /// <summary>
        /// Marks this point as a control point.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChangeToControlPoint()
        {
            this.IsControlPoint = true;
            OnPropertyChanged("IsControlPoint");
        }

        /// <summary>
        /// Deletes the point.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete()
        {
            IsDeleted = true;
        }

        /// <summary>
        /// Sets the current version number back to the unadjusted version.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RevertToUnadjusted()
        {
            // If no traverse coordinate was ever added, UnadjustedVersion is 0, which is never a
            // key, so the current version is kept.
            if (!_Coordinates.ContainsKey(UnadjustedVersion))
                return;

            MakeCurrent(UnadjustedVersion);
        }

        /// <summary>
        /// Makes the version current and announces every property that reads the current coordinate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MakeCurrent(int version)
        {
            CurrentVersion = version;
            OnPropertyChanged("CurrentCoordinate");
            OnPropertyChanged("Northing");
            OnPropertyChanged("Easting");
            OnPropertyChanged("Height");
            OnPropertyChanged("IsMeasuredPoint");
            OnPropertyChanged("IsUsedForSetupCalculation");
        }

        /// <summary>
        /// Check if the point proviously traverse calculated with same coordinates.
        /// Returns unique point verison.
        /// </summary>
        /// <param name="newCoordinate">Coordinate to check.</param>
        /// <returns>Unique point verison.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetTraverseCoordinateIndex(Coordinate newCoordinate)
        {
            var uniqIndex = -1;
            var lastPointCoord = LastTraverseCalculatedCoordinates;
            
            if (lastPointCoord == null)
                return uniqIndex;
            
            var diffCoord = newCoordinate - lastPointCoord;
            
            // A new traverse result counts as the same as the last one when the Distance of their
            // difference is below 1e-6, so repeating an adjustment does not add another version.
            if (diffCoord.Distance < 1e-6)
            {
                // lastPointCoord was read from _Coordinates, so a matching entry exists and Last
                // does not throw. If several entries match, the highest version is taken.
                uniqIndex = _Coordinates.Last(a => a.Value.Equals(lastPointCoord)).Key;
            }

            return uniqIndex;
        }

        /// <summary>
        /// Called when property changed.
        /// </summary>
        /// <param name="propName">Name of the property.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnPropertyChanged(String propName)
        {
            // The handler is copied first so that an unsubscribe between the null check and the
            // call cannot leave a null delegate.
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propName));
        }
        
        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"></see> to compare with the current <see cref="T:System.Object"></see>.</param>
        /// <returns>
        /// true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            var p = obj as Point;
            
            if (p == null) return false;
            
            // Points are equal by Id alone, so two points with the same Id but different names or
            // coordinates compare equal.
            return this.Id == p.Id;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // The hash code matches Equals, and Id has a private setter and is set only in
            // constructors, so the hash stays stable while the point is held in a hash set.
            return Id.GetHashCode();
        }
        
        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return string.Format("{0}, {1}", Name, this.CurrentCoordinate);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the ID.
        /// </summary>
        [DataMember]
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return _Name;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // String inequality compares by value, so assigning an equal name raises no
                // notification.
                if (_Name != value)
                {
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Gets the time stamp.
        /// </summary>
        /// <value>The time stamp.</value>
        [DataMember]
        public DateTime TimeStamp { get;  private set; }

        /// <summary>
        /// Gets the version number of current coordinate.
        /// </summary>
        /// <value>The current version.</value>
        [DataMember]
        internal int CurrentVersion { get; set; }

        /// <summary>
        /// Gets the last target used for this point.
        /// </summary>
        /// <value>The last target.</value>
        [DataMember]
        public Target LastTarget { get; internal set; }

        /// <summary>
        /// Returns the coordinates for this point with the current version number.
        /// </summary>
        public Coordinate CurrentCoordinate
        {
            get
            {
                // The indexer throws KeyNotFoundException when CurrentVersion is not a stored key,
                // for example while the point has no coordinates.
                return _Coordinates[this.CurrentVersion];
            }
        }

        /// <summary>
        /// Returns the unadjusted coordinates.
        /// </summary>
        public Coordinate UnadjustedCoordinate
        {
            get
            {
                // A point whose current coordinate is not traverse calculated is already
                // unadjusted, so its current coordinate is returned.
                return IsTraverseAdjustedPoint
                            ? _Coordinates[UnadjustedVersion]
                            : _Coordinates[CurrentVersion];
            }
        }

        /// <summary>
        /// Returns the northing for this point in metre.
        /// </summary>
        /// <value>The northing.</value>
        public double Northing
        {
            get
            {
                return this.CurrentCoordinate.Northing;
            }
        }

        /// <summary>
        /// Returns the easting for this point.
        /// </summary>
        /// <value>The easting.</value>
        public double Easting
        {
            get
            {
                return this.CurrentCoordinate.Easting;
            }
        }
        
        /// <summary>
        /// Returns the height for this point in metre.
        /// </summary>
        /// <value>The height.</value>
        public double Height
        {
            get
            {
                return this.CurrentCoordinate.Height;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a measured point.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is a measured point; otherwise, <c>false</c>.
        /// </value>
        public bool IsMeasuredPoint
        {
            get
            {
                return this.CurrentCoordinate.CoordinateType == CoordinateType.Measured;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a traverse adjusted point.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is a traverse adjusted point; otherwise, <c>false</c>.
        /// </value>
        public bool IsTraverseAdjustedPoint
        {
            get
            {
                return this.CurrentCoordinate.CoordinateType == CoordinateType.TraverseCalculated;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current coordinate is used for setup calculation.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the current coordinate is used for setup calculation; otherwise, <c>false</c>.
        /// </value>
        public bool IsUsedForSetupCalculation
        {
            get
            {
                return this.CurrentCoordinate.IsUsedForSetupCalculation;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a control point.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is a control point; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsControlPoint { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is a station point.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is a station point; otherwise, <c>false</c>.
        /// </value>
        [DataMember]
        public bool IsStationPoint { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether this instance is deleted.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is deleted; otherwise, <c>false</c>.
        /// </value>
        public bool IsDeleted
        {
            get
            {
                return this.isDeleted;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set
            {
                // The event is raised only on a real change, so calling Delete twice notifies
                // once.
                if (this.isDeleted != value)
                {
                    this.isDeleted = value;
                    OnPropertyChanged("IsDeleted");
                }
            }
        }

        /// <summary>
        /// Returns true if the point can be deleted.
        /// </summary>
        /// <value>True if the point can be deleted.</value>
        public bool CanDelete
        {
            get
            {
                // IsUsedForSetupCalculation reads CurrentCoordinate, so this also throws for a
                // point without coordinates.
                return this.IsStationPoint == false && this.IsUsedForSetupCalculation == false;
            }
        }

        /// <summary>
        /// Gets the ID of the project this point belongs to.
        /// </summary>
        /// <value>The ID of the project this point belongs to</value>
        [DataMember]
        public Guid ProjectId { get; private set; }

        /// <summary>
        /// Gets the collection of coordinates for this point.
        /// </summary>
        /// <value>The coordinates.</value>
        public IEnumerable<Coordinate> Coordinates
        {
            get
            {
                // This is a live view of the sorted list in version order, not a copy.
                return _Coordinates.Values;
            }
        }

        /// <summary>
        /// Gets the last measured coordinates.
        /// </summary>
        public Coordinate LastMeasuredCoordinates
        {
            get
            {
                // Values are in ascending version order, so the reversed sequence yields the
                // highest version first. The result is null when no measured coordinate exists.
                return Coordinates.Reverse().FirstOrDefault(c => c.CoordinateType == CoordinateType.Measured);
            }
        }

        /// <summary>
        /// Gets the last traverse calculated coordinates.
        /// </summary>
        public Coordinate LastTraverseCalculatedCoordinates
        {
            get
            {
                // Highest version first; the result is null when no traverse calculated coordinate
                // exists, which GetTraverseCoordinateIndex relies on.
                return Coordinates.Reverse().FirstOrDefault(c => c.CoordinateType == CoordinateType.TraverseCalculated);
            }
        }

        #endregion

        #endregion
    }

    #endregion
}
