/*
 * Models a surveying traverse as an ordered list of setups with a small open, closed or aborted
 * state machine. Setups are appended with StationIdx equal to their list position, and
 * CurrentStationIdx either points at a setup or, after Move, one past the last one (IsMoved). The
 * Can* methods are the guards to check before Move, Close, Abort or Open, and they read the
 * current or previous setup's foresight and CanClose flag. A setup's CanClose flag is set when its
 * foresight is a control point, or is carried over from the setup before it, so later setups stay
 * closable once a control point is sighted. Distance is recomputed from setup coordinates when a
 * setup is added through the public overloads or removed by Open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// DataMember sits on the backing fields rather than the public properties, so a DataContract
    /// round trip restores the fields directly without running setters, constructors or change
    /// events.
    /// </summary>
    [DataContract]
    public class Traverse : INotifyPropertyChanged
    {
        [DataMember]
        private string _name;

        [DataMember]
        private string _description;

        [DataMember]
        private string _creator;

        [DataMember]
        private TraverseState _state;

        /// <summary>
        /// Equals a setup's StationIdx while standing on it, or the setup count once moved;
        /// MoveBack and RemoveCurrentStation change the field directly, bypassing the change event.
        /// </summary>
        [DataMember]
        private int _currentStationIdx;

        /// <summary>
        /// Each StationIdx must be unique, because lookups use SingleOrDefault, which throws
        /// InvalidOperationException if two setups share an index.
        /// </summary>
        [DataMember]
        private List<TraverseSetup> _traverseSetups;

        [DataMember]
        private double _distance;

        [DataMember]
        private double _adjustedDistance;

        [DataMember]
        private Vector _closingError;

        [DataMember]
        private double _deltaAz;

        /// <summary>
        /// A new traverse is open, empty and at index 0, which already counts as moved because the
        /// index equals the empty list's count, so the first setup goes in at StationIdx 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Traverse(Guid projectId, string name, string description = "", string creator = "")
        {
            Id = Guid.NewGuid();
            Date = DateTime.Now;
            ProjectId = projectId;
            Name = name;
            Description = description;
            Creator = creator;
            CurrentStationIdx = 0;
            State = TraverseState.Open;
            _traverseSetups = new List<TraverseSetup>();
        }

        /// <summary>
        /// Rebuilds a stored traverse from flat values; the setups list starts empty and is
        /// refilled through the internal AddTraverseSetup, which does not recompute Distance, so
        /// the stored Distance stands. The Vector factory takes easting first, while the parameters
        /// list northing first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Traverse(Guid id, DateTime timeStamp, Guid projectId, string name, string description, string creator, int currentStationIdx, TraverseState state,
                          double distance, double deltaNorthing, double deltaEasting, double deltaHeight, double adjustedDistance, double deltaAz)
        {
            Id = id;
            Date = timeStamp;
            ProjectId = projectId;
            Name = name;
            Description = description;
            Creator = creator;
            CurrentStationIdx = currentStationIdx;
            State = state;
            _traverseSetups = new List<TraverseSetup>();
            Distance = distance;
            ClosingError = Vector.FromEastingNorthingHeight(deltaEasting, deltaNorthing, deltaHeight);
            AdjustedDistance = adjustedDistance;
            DeltaAz = deltaAz;
        }

        [DataMember]
        public Guid Id { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public Guid ProjectId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public DateTime Date { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _name; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // This setter and the ones below return early on an unchanged value, so
                // PropertyChanged fires only on real changes; string == compares values ordinally.
                if (_name == value)
                {
                    return;
                }
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _description; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (_description == value)
                {
                    return;
                }
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        public string Creator
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _creator; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (_creator == value)
                {
                    return;
                }
                _creator = value;
                OnPropertyChanged("Creator");
            }
        }

        public TraverseState State
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _state; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (_state == value)
                {
                    return;
                }
                _state = value;
                OnPropertyChanged("State");
            }
        }

        public int CurrentStationIdx
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _currentStationIdx; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (_currentStationIdx == value)
                {
                    return;
                }
                _currentStationIdx = value;
                OnPropertyChanged("CurrentStationIdx");
            }
        }

        public IEnumerable<TraverseSetup> TraverseSetups { [MethodImpl(MethodImplOptions.NoInlining)] get { return _traverseSetups; } }

        public double Distance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _distance; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Changes smaller than 1e-6 are ignored: the field keeps its old value and no
                // event fires. Example: 12.3456780 to 12.3456785 differs by 5e-7 and is dropped.
                if (Math.Abs(_distance - value) < 1e-6)
                {
                    return;
                }
                _distance = value;
                OnPropertyChanged("Distance");
            }
        }

        public double AdjustedDistance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _adjustedDistance; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Math.Abs(_adjustedDistance - value) < 1e-6)
                {
                    return;
                }
                _adjustedDistance = value;
                OnPropertyChanged("AdjustedDistance");
            }
        }

        public Vector ClosingError
        {
            // Aborted traverses have no meaningful values, so an invalid result is returned
            // to make it easier to filter them for statistics.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return State != TraverseState.Aborted ? _closingError : Vector.FromEastingNorthingHeight(-1, -1, -1); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The comparison is by reference, so a new Vector with the same components still
                // replaces the field and raises the event.
                if (ReferenceEquals(_closingError, value))
                {
                    return;
                }
                _closingError = value;
                OnPropertyChanged("ClosingError");
            }
        }

        public double DeltaAz
        {
            // Aborted traverses report NaN; the stored value is kept and shows again if Open sets
            // the state back to Open.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return State != TraverseState.Aborted ? _deltaAz : double.NaN; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (Math.Abs(_deltaAz - value) < 1e-6)
                {
                    return;
                }
                _deltaAz = value;
                OnPropertyChanged("DeltaAz");
            }
        }

        public bool IsEmpty { [MethodImpl(MethodImplOptions.NoInlining)] get { return !_traverseSetups.Any(); } }

        public int NoOfStations { [MethodImpl(MethodImplOptions.NoInlining)] get { return _traverseSetups.Count; } }

        /// <summary>
        /// Gives -1 when there are no setups.
        /// </summary>
        public int LastStationIdx { [MethodImpl(MethodImplOptions.NoInlining)] get { return _traverseSetups.Count - 1; } }

        /// <summary>
        /// Example: three setups at StationIdx 0 to 2 and index 3. This also holds on a new empty
        /// traverse and after Open removes the last station.
        /// </summary>
        public bool IsMoved { [MethodImpl(MethodImplOptions.NoInlining)] get { return _currentStationIdx == _traverseSetups.Count; } }

        /// <summary>
        /// The SetupId check runs before anything is created, so a rejected call leaves the list
        /// and Distance untouched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddTraverseSetup(Guid setupId)
        {
            if (_traverseSetups.Any(a => a.SetupId == setupId))
            {
                throw new ArgumentException("Setup is already part of the Traverse");
            }

            var ts = new TraverseSetup(Id, _traverseSetups.Count, setupId);
            AddTraverseSetup(ts);

            UpdateDistance();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddTraverseSetupWithoutForesight(Guid setupId, Coordinate orgCoordinate)
        {
            AddTraverseSetup(setupId, Guid.Empty, orgCoordinate, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddTraverseSetup(Guid setupId, Guid foresightId, Coordinate orgCoordinate, bool isForesightControlPoint)
        {
            if (_traverseSetups.Any(a => a.SetupId == setupId))
            {
                throw new ArgumentException("Setup is already part of the Traverse");
            }

            // This is computed before the new setup is added, so CanClose() reads a setup that
            // precedes it: the previous one if moved, otherwise the one at the current index.
            // Example: after Move to index 2, setup 1's flag decides unless the new foresight is
            // itself a control point.
            bool canClose = isForesightControlPoint || CanClose();
            TraverseSetup ts = new TraverseSetup(Id, _traverseSetups.Count, setupId, foresightId, orgCoordinate, canClose);
            AddTraverseSetup(ts);

            UpdateDistance();
        }

        /// <summary>
        /// Needs a setup at the current index, that is, not moved, because GetCurrentSetup returns
        /// null otherwise. CanClose() then reads this same setup, so a flag that is already set
        /// stays set, and a control-point foresight sets it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddForesightToCurrentSetup(Guid foresightId, bool isForesightControlPoint)
        {
            TraverseSetup curSetup = GetCurrentSetup();
            curSetup.ForesightResultId = foresightId;
            curSetup.CanClose = isForesightControlPoint || CanClose();
        }

        /// <summary>
        /// Shared append step that checks only instance and traverse ownership, not StationIdx, so
        /// callers must supply the next index. It leaves Distance to the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void AddTraverseSetup(TraverseSetup traverseSetup)
        {
            if (_traverseSetups.Contains(traverseSetup))
            {
                throw new ArgumentException("Traverse Setup is already part of the Traverse");
            }

            if (traverseSetup.TraverseId != Id)
            {
                throw new ArgumentException("traverse setup does not have the right traverse id");
            }

            _traverseSetups.Add(traverseSetup);
            OnPropertyChanged("TraverseSetups");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanMove()
        {
            if (_state != TraverseState.Open)
            {
                return false;
            }

            if (IsMoved)
            {
                return false;
            }

            // Non-empty follows from not moved, since an empty list's count 0 equals index 0, so
            // GetCurrentSetup finds a setup here as long as indices are consistent.
            bool canMove = !GetCurrentSetup().ForesightResultId.Equals(Guid.Empty);
            bool isCP = IsCurrentStationControlPoint();
            // At a control point the traverse must close instead of moving (see MustClose).
            return canMove && !isCP;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Move()
        {
            // No guard here, so call CanMove first. Distance is not recomputed and only grows once
            // the next setup is added.
            CurrentStationIdx = _traverseSetups.Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MoveBack()
        {
            // Steps back onto the last setup and clears its foresight. Once back, the traverse is
            // not moved, so CanClose() reads this same setup: its flag is kept while the traverse
            // is open, and becomes false otherwise.
            if (IsMoved)
            {
                _currentStationIdx--;
            }

            TraverseSetup curSetup = GetCurrentSetup();
            curSetup.ForesightResultId = Guid.Empty;
            curSetup.CanClose = CanClose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanClose()
        {
            if (_state != TraverseState.Open)
            {
                return false;
            }

            if (IsEmpty)
            {
                return false;
            }

            // When moved there is no setup at the index, so the last setup (index minus one) is
            // consulted.
            TraverseSetup currentSetup = IsMoved ? GetPreviousSetup() : GetCurrentSetup();
            return currentSetup.CanClose;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool MustClose() 
        {
            // Example: index 2, not moved, setup 1 flagged gives true. In that case CanMove and
            // CanAbort both return false, leaving Close as the way forward.
            return !IsEmpty && !IsMoved && IsCurrentStationControlPoint();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            State = TraverseState.Closed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanAbort()
        {
            if (_state != TraverseState.Open)
            {
                return false;
            }

            if (IsEmpty)
            {
                return false;
            }
            
            if (IsMoved)
            {
                return false;
            }

            // Aborting is offered only before a foresight is recorded on the current setup, and
            // never on a control point.
            return !IsCurrentStationControlPoint() && GetCurrentSetup().ForesightResultId.Equals(Guid.Empty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Abort()
        {
            State = TraverseState.Aborted;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanOpen()
        {
            // Only aborted traverses can be reopened; a closed one cannot.
            return _state == TraverseState.Aborted;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Open()
        {
            // Reopening discards the setup at the current index, which leaves the traverse moved.
            // Example: setups 0 to 2 at index 2; removing setup 2 leaves count 2, equal to the
            // index, and UpdateDistance stops at the now missing index 2, so only the leg from 0
            // to 1 counts. If the traverse is already moved, nothing is found and nothing is
            // removed.
            TraverseSetup currentSetup = GetCurrentSetup();
            if (currentSetup != null)
            {
                _traverseSetups.Remove(currentSetup);
                UpdateDistance();
            }
            State = TraverseState.Open;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TraverseSetup GetCurrentSetup()
        {
            // Returns null when moved or empty.
            return _traverseSetups.SingleOrDefault(ts => ts.StationIdx == _currentStationIdx);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TraverseSetup GetPreviousSetup()
        {
            return _traverseSetups.SingleOrDefault(ts => ts.StationIdx == _currentStationIdx - 1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TraverseSetup GetFirstSetup()
        {
            return _traverseSetups.SingleOrDefault(ts => ts.StationIdx == 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsCurrentStationControlPoint()
        {
            // Returns false at index 0 because no setup has StationIdx -1.
            var setup = _traverseSetups.FirstOrDefault(ts => ts.StationIdx == _currentStationIdx - 1);
            return setup != null && setup.CanClose;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateDistance()
        {
            // Adds the Distance of each coordinate difference between consecutive setups, from
            // station 0 up to the current index, and stops at the first missing index. Example:
            // index 2, with legs of 10 and 15 gives 25; at index 1 only the first leg, 10, counts
            // even if setup 2 exists. At index 0 the result is 0.
            var dist = 0d;

            if (_currentStationIdx > 0)
            {
                var curSetup = _traverseSetups.SingleOrDefault(ts => ts.StationIdx == 0);
                if (curSetup != null)
                {
                    for (var i = 1; i <= _currentStationIdx; ++i)
                    {
                        var nxtSetup = _traverseSetups.SingleOrDefault(ts => ts.StationIdx == i);
                        if (nxtSetup == null)
                        {
                            break;
                        }

                        dist += (nxtSetup.OrgCoordinate - curSetup.OrgCoordinate).Distance;
                        curSetup = nxtSetup;
                    }
                }
            }
            Distance = dist;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnPropertyChanged(string propName)
        {
            // Listeners match on these literal names, so they must stay equal to the property
            // names.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            // Identity is the Id alone, and only between objects of the exact same runtime type;
            // name, state and setups are ignored. GetHashCode also uses Id, and only the
            // constructors set it, so the two stay consistent.
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Traverse)obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool Equals(Traverse other)
        {
            return Id.Equals(other.Id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveCurrentStation()
        {
            // Neither Distance nor any change event is updated. RemoveAt uses the list position,
            // which matches StationIdx while setups are appended in order and only the last one is
            // removed. After a move there is no setup at the current index, so the last one goes;
            // either way the traverse is left moved, ready for a new setup at the current index.
            if (IsMoved)
            {
                _currentStationIdx--;
            }
            // On an empty traverse the index drops to -1 and RemoveAt throws
            // ArgumentOutOfRangeException.
            _traverseSetups.RemoveAt(_currentStationIdx);
        }
    }
}
