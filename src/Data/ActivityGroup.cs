/*
 * Holds an ordered, serializable list of members, each wrapping one Activity with a name, a retry
 * count, an abort-on-error flag and a Redo flag. Adding activities goes through Insert, which
 * derives each member's name and abort flag from the activity's type. Both classes raise
 * PropertyChanged only when a value actually changes, and both compare equal by Id alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
	[DataContract]
	public sealed class ActivityGroup :
		INotifyPropertyChanged
	{
		// constructors

		public ActivityGroup(string name, IList<ActivityGroupMember> members)
			:
			this(Guid.NewGuid(), name, members)
		{

		}

		/// <summary>
		/// The incoming sequence is copied into a new list, so later changes to the caller's
		/// collection do not reach the group. A null name is accepted.
		/// </summary>
		internal ActivityGroup(Guid id, string name, IEnumerable<ActivityGroupMember> members)
		{
			if (members == null)
				throw new ArgumentNullException("members");

			this.Id = id;
			this.Members = new List<ActivityGroupMember>(members);
			this.Name = name;

			// indicate, the group was just created(never run)
			this.LastExecutionContextId = Guid.Empty;
		}

		/// <summary>
		/// Members must exist before the loop, because each activity goes through Add and so gets
		/// the name and abort flag chosen in Insert.
		/// </summary>
		public ActivityGroup(string name, IEnumerable<Activity> activies)
		{
			if (activies == null)
				throw new ArgumentNullException("activies");

			this.Id = Guid.NewGuid();
			this.Members = new List<ActivityGroupMember>();

			foreach (Activity a in activies)
				Add(a);

			this.Name = name;

			// indicate, the group was just created(never run)
			this.LastExecutionContextId = Guid.Empty;
		}

		/// <summary>
		/// The cast selects the IEnumerable&lt;Activity&gt; constructor; without it this call would
		/// bind back to this same params constructor.
		/// </summary>
		public ActivityGroup(string name, params Activity[] activies)
			:
			this(name, (IEnumerable<Activity>)activies)
		{

		}

		// properties

		[DataMember]
		public Guid Id
		{
			get;
			private set;
		}

		[DataMember]
		public String Name
		{
			get;
			private set;
		}

		[DataMember]
		public List<ActivityGroupMember> Members
		{
			get;
			private set;
		}

		public IEnumerable<Activity> Activities
		{
			get
			{
				// Deferred query, so enumerating it later reflects whatever Members holds at that
				// moment.
				return from c in this.Members
					   select c.Activity;
			}
		}

		// methods

		public void Reset()
		{
			// Raises Redo notifications only on members whose flag was true.
			this.Members.ForEach(c => c.Redo = false);
		}

		[DataMember]
		private Guid _LastExecutionContextId;
		public Guid LastExecutionContextId
		{
			get { return _LastExecutionContextId; }
			internal set
			{
				// The equality guard keeps listeners from being notified when the same id is
				// assigned again.
				if (_LastExecutionContextId == value)
					return;

				_LastExecutionContextId = value;
				OnPropertyChanged("LastExecutionContextId");
			}
		}

		public void Add(Activity activity)
		{
			Insert(this.Members.Count, activity);
		}

		/// <summary>
		/// The index must lie in 0..Count or List.Insert throws. The name is the target id for a
		/// TargetScan, the field-of-view type text for a RangeScan or ImageScan, and empty
		/// otherwise. If an activity matches several of these types, the last matching check wins.
		/// </summary>
		public void Insert(int index, Activity activity)
		{
			string name = string.Empty;

			if (activity is TargetScan)
				name = (activity as TargetScan).Target.Id;

			if (activity is RangeScan)
				name = (activity as RangeScan).FieldOfViewType.ToString();

			if (activity is ImageScan)
				name = (activity as ImageScan).FieldOfViewType.ToString();

			// If a TargetScan is in a TargetScanCollection Group, the Target is not going to be found.
			bool abortGroupOnError = activity is TargetScan ? false : true;

			// Members created here always get zero retries on error.
			this.Members.Insert(index, new ActivityGroupMember(name, 1, 0, abortGroupOnError, activity));
		}

		public void Remove(Activity activity)
		{
			// Only the first member whose Activity compares equal with == is removed, so a
			// duplicated activity leaves later entries in place. No match does nothing.
			ActivityGroupMember am = (from c in this.Members where c.Activity == activity select c).FirstOrDefault();

			if (am != null)
				this.Members.Remove(am);
		}

		// events

		private PropertyChangedEventHandler propertyChanged;

		public event PropertyChangedEventHandler PropertyChanged
		{
			add { this.propertyChanged += value; }
			remove { this.propertyChanged -= value; }
		}

		private void OnPropertyChanged(String propName)
		{
			// Does nothing when there are no subscribers.
			if (this.propertyChanged != null)
				this.propertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		#region Object overrides

		/// <summary>
		/// Identity rests on Id only, so a deserialized copy equals its source even if its members
		/// differ.
		/// </summary>
		public override bool Equals(object obj)
		{
			ActivityGroup ag = obj as ActivityGroup;
			if (ag == null)
				return false;

			return this.Id == ag.Id;
		}

		public override int GetHashCode()
		{
			return this.Id.GetHashCode();
		}

		#endregion
	}

	[DataContract]
	public sealed class ActivityGroupMember :
		INotifyPropertyChanged
	{

		// constructors

		public ActivityGroupMember(string name,
				int repeats,
				int retriesOnError,
				bool abortGroupOnError,
				Activity activity)
			:
			this(Guid.NewGuid(), name, retriesOnError, abortGroupOnError, activity)
		{
		}

		/// <summary>
		/// Every member starts with Redo cleared.
		/// </summary>
		internal ActivityGroupMember(Guid id,
				string name,
				int retriesOnError,
				bool abortGroupOnError,
				Activity activity)
		{
			this.Id = id;
			this.Name = name;
			this.RetriesOnError = retriesOnError;
			this.AbortGroupOnError = abortGroupOnError;
			this.Activity = activity;
			this.Redo = false;
		}

		// properties

		[DataMember]
		public Guid Id
		{
			get;
			private set;
		}

		[DataMember]
		public int RetriesOnError
		{
			get;
			private set;
		}

		[DataMember]
		public bool AbortGroupOnError
		{
			get;
			private set;
		}

		[DataMember]
		public Activity Activity
		{
			get;
			private set;
		}

		[DataMember]
		public string Name
		{
			get;
			private set;
		}

		[DataMember]
		private bool _Redo;
		public bool Redo
		{
			get { return _Redo; }
			set
			{
				// Same change guard as LastExecutionContextId, so Reset notifies only for members
				// that were set.
				if (_Redo == value)
					return;

				_Redo = value;
				OnPropertyChanged("Redo");
			}
		}

		// methods

		public override string ToString()
		{
			return string.Format("ID: {0}. Activity: {1} Redo: {2}", Name, this.Activity, this.Redo);
		}

		private PropertyChangedEventHandler propertyChanged;

		public event PropertyChangedEventHandler PropertyChanged
		{
			add { this.propertyChanged += value; }
			remove { this.propertyChanged -= value; }
		}

		private void OnPropertyChanged(String propName)
		{
			if (this.propertyChanged != null)
				this.propertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		#region Object overrides

		/// <summary>
		/// Like ActivityGroup, two members are equal exactly when their Ids match.
		/// </summary>
		public override bool Equals(object obj)
		{
			ActivityGroupMember ag = obj as ActivityGroupMember;
			if (ag == null)
				return false;

			return this.Id == ag.Id;
		}

		public override int GetHashCode()
		{
			return this.Id.GetHashCode();
		}
		#endregion
	}
}
