/*
 * Holds one scanning project as a data contract: descriptive properties that raise PropertyChanged
 * only when their value really changes, plus live lists of setups and traverses. New setups flow
 * through a chain of AddStdSetup overloads: pick a unique station name, build a manual Point at
 * zero coordinates, pick a unique scan world name, construct the Setup, then register it with
 * AddSetup. AddSetup and AddTraverse reject duplicates and items whose ProjectId differs from this
 * project's Id. Stations are not stored but derived on demand by grouping setups per station
 * point.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using Alrinor.Scanning.Control;

namespace Alrinor.Scanning.Data
{
    [DataContract]
    public class Project
    {
        #region delegates and events
        /// <summary>
        /// Raised through OnPropertyChanged, including with "Setups" and "Traverses" when the lists
        /// change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion events

        #region static and const
        /// <summary>
        /// Used by the short AddStdSetup overload, and by GetNextStationName when StationIdTemplate
        /// is blank.
        /// </summary>
        public const string DefaultStationIdPrefix = "Station-";

        /// <summary>
        /// The naming helpers below log each generated name to this source.
        /// </summary>
        static readonly TraceSource Tracer = new TraceSource("PROJECTINFO");

        #endregion static and const

        #region fields
        /// <summary>
        /// The serializer reads and writes these backing fields directly, so restoring a project
        /// does not go through the setters and raises no change events.
        /// </summary>
        [DataMember]
        private string _Name;
        [DataMember]
        private string _Creator;
        [DataMember]
        private string _Description;
        [DataMember]
        private DateTime _Date;
        [DataMember]
        private ScannerType _scannerType;
        [DataMember]
        private StorageLocation location;
        #endregion fields

        #region constructors
        /// <summary>
        /// Name, Creator and Description stay null here. DataContractSerializer does not run
        /// constructors, so a deserialized project gets its lists from the stored data instead.
        /// </summary>
        public Project()
        {
            Id = System.Guid.NewGuid();
            Date = DateTime.Now;
            ScannerType = ScannerType.ScanStationUnknown;
            ModificationIndex = 0;
            _stationIdTemplate = "";
            _Setups = new List<Setup>();
            _Traverses = new List<Traverse>();
            ThumbnailId = System.Guid.Empty;
        }

        /// <summary>
        /// Rebuilds a project from stored values. The setters raise PropertyChanged here, but no
        /// handler can be attached yet, so nothing is notified.
        /// </summary>
        internal Project(Guid id, String name, String creator, String description, DateTime timeStamp, ScannerType scannerType, uint modificationIndex, String stationIdTemplate, Guid thumbnailId)
        {
            Id = id;
            Name = name;
            Creator = creator;
            Description = description;
            Date = timeStamp;
            ScannerType = scannerType;
            ModificationIndex = modificationIndex;
            StationIdTemplate = stationIdTemplate;
            _Setups = new List<Data.Setup>();
            _Traverses = new List<Traverse>();
            ThumbnailId = thumbnailId;
        }
        #endregion constructors

        #region properties
        /// <summary>
        /// Only the constructors assign the identity that setups and traverses must carry as their
        /// ProjectId.
        /// </summary>
        [DataMember]
        public Guid Id { get; private set; }

        public String Name
        {
            get { return _Name; }
            set
            {
                // Assigning an equal string is a no-op and fires no event.
                if (_Name == value)
                    return;
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        public String Creator
        {
            get { return _Creator; }
            set
            {
                if (_Creator == value)
                    return;
                _Creator = value;
                OnPropertyChanged("Creator");
            }
        }

        public String Description
        {
            get { return _Description; }
            set
            {
                if (_Description == value)
                    return;
                _Description = value;
                OnPropertyChanged("Description");
            }
        }

        public DateTime Date
        {
            get { return _Date; }
            set
            {
                if (_Date == value)
                    return;
                _Date = value;
                OnPropertyChanged("Date");
            }
        }

        public ScannerType ScannerType
        {
            get { return _scannerType; }
            set
            {
                if (_scannerType == value)
                    return;
                _scannerType = value;
                OnPropertyChanged("ScannerType");
            }
        }

        public StorageLocation Location
        {
            get { return location; }
            set
            {
                if (location == value)
                    return;
                location = value;
                OnPropertyChanged("Location");
            }
        }

        [DataMember]
        public uint ModificationIndex { get; internal set; }

        private string _stationIdTemplate;
        [DataMember]
        public String StationIdTemplate { get { return _stationIdTemplate; } set { _stationIdTemplate = value; } }

        [DataMember]
        public Guid ThumbnailId
        {
            get;
            set;
        }

        #endregion properties

        #region setups
        [DataMember]
        internal List<Setup> _Setups { get; private set; }

        /// <summary>
        /// Exposes the live list itself, so callers see later additions and removals.
        /// </summary>
        public IEnumerable<Setup> Setups { get { return _Setups; } }

        /// <summary>
        /// Rebuilt on every enumeration. GroupBy keeps first-appearance order: setups at points A,
        /// B, A yield two stations, A with two setups and B with one.
        /// </summary>
        public IEnumerable<Station> Stations
        {
            get
            {
                foreach (var grp in Setups.GroupBy(s => s.StationPoint.Id))
                {
                    yield return new Station(grp);
                }

            }
        }

        public string CreateUniqueStationName(string stationIdPrefix)
        {
            // Only names of points that currently have setups count as taken.
            string newStationName = Naming.GenerateUniqueName(stationIdPrefix, Stations.Select(station => station.StationPoint.Name).ToArray());
            Tracer.TraceEvent(TraceEventType.Information, 1, "CreateUniqueStationName new: {0}", newStationName);
            return newStationName;
        }

        public string CreateUniqueScanWorldName(Point stationPoint)
        {
            // Names are checked against every setup in the project, not only those at
            // stationPoint.
            List<string> existingNames = Setups.Select(setup => setup.Name).ToList();
            int counter = 1;
            string newScanWorldName;
            do
            {
                // The counter is zero-padded to three digits, so 1 gives "SW-001" and 1000 gives
                // "SW-1000". The first free number wins: with SW-001 and SW-003 taken, this
                // returns SW-002.
                newScanWorldName = String.Format("SW-{0}", counter.ToString("000"));
                counter++;
                Tracer.TraceEvent(TraceEventType.Verbose, 1, "CreateUniqueScanWorldName {0}", newScanWorldName);
            } while (existingNames.Contains(newScanWorldName));
            Tracer.TraceEvent(TraceEventType.Information, 1, "CreateUniqueScanWorldName new: {0}", newScanWorldName);
            return newScanWorldName;
        }

        /// <summary>
        /// Adds and returns a new std setup to the project.
        /// The project creates a new station and a new std setup and adds it to the project model.
        /// No logic involved in creating the instrument itself or setting up the setup environment in the instrument.
        /// </summary>
        /// <returns>the setup</returns>
        public Setup AddStdSetup(String instrumentSerialNo, String instrumentType, String instrumentFirmware, double heightOverPoint = 0, double orientation = 0, double omega = 0, double phi = 0)
        {
            // Uses no GPS position and the default station prefix.
            return AddStdSetup(instrumentSerialNo, instrumentType, instrumentFirmware, null, DefaultStationIdPrefix, heightOverPoint, orientation, omega, phi);
        }

        public Setup AddStdSetup(String instrumentSerialNo, String instrumentType, String instrumentFirmware, GpsPosition lastGpsPosition, string stationIdPrefix, double heightOverPoint = 0, double orientation = 0, double omega = 0, double phi = 0)
        {
            string stationName = CreateUniqueStationName(stationIdPrefix);

            // The new point belongs to this project, uses manual coordinates, and starts at the
            // origin with empty strings for its last two arguments.
            Point point = new Point(stationName, this.Id, CoordinateType.Manual, 0, 0, 0, "", "");
            return AddStdSetup(point, instrumentSerialNo, instrumentType, instrumentFirmware, lastGpsPosition, heightOverPoint, orientation, omega, phi);
        }

        /// <summary>
        /// this method is now almost the same as #AddStdSetup with stationIdPrefix
        /// </summary>
        public Setup AddNamedStdSetup(String stationName, String instrumentSerialNo, String instrumentType, String instrumentFirmware, GpsPosition lastGpsPosition, double heightOverPoint = 0, double orientation = 0, double omega = 0, double phi = 0)
        {
            // Whitespace-only names fall back to the generated name. A null stationName throws on
            // Trim.
            if (stationName.Trim() == String.Empty)
                stationName = GetNextStationName();

            Point point = new Point(stationName, this.Id, CoordinateType.Manual, 0, 0, 0, "", "");
            return AddStdSetup(point, instrumentSerialNo, instrumentType, instrumentFirmware, lastGpsPosition, heightOverPoint, orientation, omega, phi);
        }

        /// <summary>
        /// The other AddStdSetup overloads and AddNamedStdSetup all end here.
        /// </summary>
        public Setup AddStdSetup(Point stationPoint, String instrumentSerialNo, String instrumentType, String instrumentFirmware, GpsPosition lastGpsPosition = null, double heightOverPoint = 0, double orientation = 0, double omega = 0, double phi = 0)
        {
            string scanWorldName = CreateUniqueScanWorldName(stationPoint);

            Setup stdSetup = new Setup(scanWorldName, SetupMethod.StandardSetup, stationPoint, instrumentSerialNo, instrumentType, instrumentFirmware, heightOverPoint, orientation, omega, phi, lastGpsPosition);
            AddSetup(stdSetup);
            return stdSetup;
        }

        /// <summary>
        /// Same as the point-based AddStdSetup, except the caller chooses the SetupMethod.
        /// </summary>
        public Setup AddSetup(SetupMethod method, Point stationPoint, String instrumentSerialNo, String instrumentType, String instrumentFirmware, GpsPosition lastGpsPosition = null, double heightOverPoint = 0, double orientation = 0, double omega = 0, double phi = 0)
        {
            string scanWorldName = CreateUniqueScanWorldName(stationPoint);

            Setup stdSetup = new Setup(scanWorldName, method, stationPoint, instrumentSerialNo, instrumentType, instrumentFirmware, heightOverPoint, orientation, omega, phi, lastGpsPosition);
            AddSetup(stdSetup);
            return stdSetup;
        }

        public Setup AddQuickOrientationSetup(String instrumentSerialNo, String instrumentType, String instrumentFirmware, Point stationPoint, EnvironmentalCorrection environmentalCorrection, double instrumentHeight, double orientation, double userDefinedOrientation)
        {
            string scanWorldName = CreateUniqueScanWorldName(stationPoint);
            // Omega and phi are fixed at zero and no GPS position is passed.
            Setup quickOrientationSetup = new Setup(scanWorldName, SetupMethod.QuickOrientation, stationPoint, instrumentSerialNo, instrumentType, instrumentFirmware, instrumentHeight, orientation, 0, 0,null);
            // Set before AddSetup, so "Setups" listeners already see the user-defined orientation.
            quickOrientationSetup.UserDefinedOrientation = userDefinedOrientation;
            AddSetup(quickOrientationSetup);
            return quickOrientationSetup;
        }

        public void AddSetup(Setup setup)
        {
            // Contains uses Setup's equality, so an equal setup counts as a duplicate even if it
            // is a different instance.
            if (_Setups.Contains(setup))
                throw new ArgumentException("setup already part of the project");
            if (setup.ProjectId != Id)
                throw new ArgumentException("setup does not have the right project id");
            _Setups.Add(setup);
            OnPropertyChanged("Setups");
        }

        public void RemoveSetup(Setup setup)
        {
            // Removing a setup that is not present is silent and raises no event.
            if (!_Setups.Contains(setup))
                return;
            _Setups.Remove(setup);
            OnPropertyChanged("Setups");
        }

        #endregion setups

        #region traverses
        [DataMember]
        internal List<Traverse> _Traverses { get; private set; }

        public IEnumerable<Traverse> Traverses { get { return _Traverses; } }

        public string CreateUniqueTraverseName(string traverseIdPrefix)
        {
            // Works like CreateUniqueStationName, but takes the taken names from traverse names.
            string newTraverseName = Naming.GenerateUniqueName(traverseIdPrefix, Traverses.Select(traverse => traverse.Name).ToArray());
            Tracer.TraceEvent(TraceEventType.Information, 1, "CreateUniqueTraverseName new: {0}", newTraverseName);
            return newTraverseName;
        }

        public void AddTraverse(Traverse traverse)
        {
            // Applies the same duplicate and project-id rules as AddSetup.
            if (_Traverses.Contains(traverse))
                throw new ArgumentException("traverse alread part of the project");
            if (traverse.ProjectId != Id)
                throw new ArgumentException("traverse does not have the right project id");
            _Traverses.Add(traverse);
            OnPropertyChanged("Traverses");
        }

        public void RemoveTraverse(Traverse traverse)
        {
            // An absent traverse is ignored without an event.
            if (!_Traverses.Contains(traverse))
                return;
            _Traverses.Remove(traverse);
            OnPropertyChanged("Traverses");
        }

        #endregion traverses

        /// <summary>
        /// Virtual so subclasses can intercept notifications. Without subscribers it does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public string GetNextStationName()
        {
            // A blank template falls back to "Station-". Either prefix goes through
            // CreateUniqueStationName, so the result avoids existing station names.
            if (StationIdTemplate.Trim() == String.Empty)
                return CreateUniqueStationName(DefaultStationIdPrefix);
            else
                return CreateUniqueStationName(StationIdTemplate);
        }
    }
}
