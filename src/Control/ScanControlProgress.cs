using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Alrinor.Scanning.Data;

namespace Alrinor.Scanning.Control
{
    /// <summary>
    /// Contains progress properties of a workflow
    /// </summary>
    [DataContract]
    public class ScanControlProgress : Progress
    {
        /// <summary>
        /// Progress accumulated by activities done.
        /// </summary>
        long _accumulatedProgress;

        /// <summary>
        /// ProgressChanged event when "major changes" of progress take place
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressChangedEvent;

        /// <summary>
        /// Activity group identifier, indicates the current examination phase
        /// </summary>
        [DataMember]
        public Guid ActivityGroupId { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// Actual progress identifier, typically the current activity currently under execution
        /// </summary>
        [DataMember]
        public Guid ActivityId { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// Activity list with estimated times         
        /// </summary>
        [DataMember]
        public Dictionary<Guid, int> EstimatedActivityTimes { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// Estimated time
        /// </summary>
        public long GroupProgress { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// Estimated time
        /// </summary>
        public long? GroupEnd { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
        /// <summary>
        /// Resets the task group progress.
        /// </summary>
        /// <param name="group">The group.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetTaskGroupProgress(ActivityGroup group)
        {
                // Clears the group state and then the per-activity state under one lock, so no
                // progress update sees a half-reset group.
                lock (this)
                {
                    ActivityGroupId = (group == null) ? Guid.Empty : group.Id;
                    EstimatedActivityTimes = null;
                    _accumulatedProgress = 0;
                    GroupEnd = null;
                    GroupProgress = 0;

                    // Runs after GroupProgress is set to zero, so the nested reset adds nothing to
                    // the accumulated progress.
                    ResetTaskProgress(Guid.Empty, null, null);
                    SetControlFlags(ControlFlags.None);
                }
        }

        /// <summary>
        /// Sets the estimated activity times.
        /// </summary>
        /// <param name="estimatedActivityTimes">The estimated activity times.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetEstimatedActivityTimes(Dictionary<Guid, int> estimatedActivityTimes)
        {
                // A null dictionary throws here. GroupEnd becomes the sum of all estimated times,
                // e.g. 30 and 70 give 100.
                lock (this)
                {
                    EstimatedActivityTimes = estimatedActivityTimes;
                    GroupEnd = EstimatedActivityTimes.Values.Sum();
                }
        }

        /// <summary>
        /// Sets new target values, ex ActivityId and TaskProgress.
        /// </summary>
        /// <param name="activityId">Current activity Id.</param>
        /// <param name="progressEnd">Current activity end, in progress steps.</param>
        /// <param name="estimatedTime">The estimated time.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetTaskProgress(Guid activityId, int? progressEnd, TimeSpan? estimatedTime)
        {
                lock (this)
                {
                    // GroupProgress already holds the accumulated progress plus the finished
                    // activity's share, so it becomes the new total before a new activity begins.
                    _accumulatedProgress = GroupProgress;
                    ActivityId = activityId;

                    // Widens the int end to long and keeps null as null.
                    long? end = progressEnd != null ? (long?)progressEnd.Value : null;
                    ResetProgress(end, estimatedTime);
                }
        }

        /// <summary>
        /// Sets the task progress.
        /// </summary>
        /// <param name="value">The progress value.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetTaskProgress(long value)
        {
            // The base value is updated before the lock is taken.
            base.SetTaskProgress(value);

            int activityTimes;
            lock (this)
            {
                // With no known end there is nothing to scale against, so no event is raised.
                if (TaskEnd == null)
                    return;

                if (TaskEnd != 0)
                {
                    try
                    {
                        // An activity missing from the dictionary counts as zero time. A null
                        // dictionary throws and lands in the catch below.
                        EstimatedActivityTimes.TryGetValue(ActivityId, out activityTimes);

                        // Scales the activity's estimated time by its fraction done, e.g. time 40,
                        // progress 50 of 200 gives accumulated plus 10.
                        GroupProgress = _accumulatedProgress + (long)Math.Round((double)activityTimes * (double)TaskProgress / TaskEnd.Value);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error: {0}, ActivityId = {1}", ex.Message, ActivityId);
                        Console.WriteLine("TaskProgress = {0} of {1}", TaskProgress, TaskEnd);
                    }
                }

                // The distance since the last raised event decides whether a new one is due.
                long difference = Math.Abs(TaskProgress - LastEventProgress);

                // ignore too small step differences for events
                if (TaskProgress > 1 && TaskProgress < TaskEnd.Value)
                {
                    // Steps under half a percent of the end are dropped, e.g. fewer than 5 with an
                    // end of 1000. The first and last steps always raise an event.
                    if (difference < (TaskEnd.Value / 200))
                    {
                        return;
                    }
                }

                LastEventProgress = TaskProgress;

                // Raised while the lock is held, so handlers run inside it.
                OnProgressChangedEvent();
            }
        }

        /// <summary>
        /// ProgressChangedEvent occurs when a progress event has to be distributed
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnProgressChangedEvent()
        {
            ProgressEventArgs args = new ProgressEventArgs(ActivityId, TaskProgress, TaskEnd,
                GroupProgress, GroupEnd, EstimatedTime, CanCancel, CanSuspend, CanResume);

            // Handlers run on the calling thread. A handler that throws passes the exception up to
            // the caller.
            if (ProgressChangedEvent != null)
            {
                ProgressChangedEvent(this, args);
            }
        }
    }
}
