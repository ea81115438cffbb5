using System;
using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning
{
    /// <summary>
    /// Event args that report the progress of a task
    /// </summary>
    public class ProgressEventArgs : PxxEventArgs
    {
        /// <summary>
        /// Id of task that generates events
        /// </summary>
        public Guid ActivityId { get; private set; }

        /// <summary>
        /// The current progress of the task.
        /// </summary>
        public long TaskProgress { get; private set; }

        /// <summary>
        /// IF the task is a finite task: The max progress value the task will have.
        /// </summary>
        public long? TaskEnd { get; private set; }

        /// <summary>
        /// The current progress of the group.
        /// </summary>
        public long GroupProgress { get; private set; }

        /// <summary>
        /// Total progress of the group.
        /// </summary>
        public long? GroupEnd { get; private set; }

        /// <summary>
        /// The estimated remained time of the group.
        /// </summary>
        public TimeSpan? EstimatedTime { get; private set; }

        /// <summary>
        /// Indicates whether the currently running task can be canceled.
        /// </summary>
        public bool CanCancel { get; private set; }

        /// <summary>
        /// Indicates whether the currently running task can be suspended.
        /// </summary>
        public bool CanSuspend { get; private set; }

        /// <summary>
        /// Indicates whether the currently suspended task can be resumed.
        /// </summary>
        public bool CanResume { get; private set; }
       

        /// <summary>
        /// Short form for reporting progress only: the activity id is Guid.Empty and cancel,
        /// suspend and resume are all false.
        /// </summary>
        public ProgressEventArgs(long taskProgress, long? taskEnd, long groupProgress, long? groupEnd, TimeSpan? estimatedTime)
            : this(Guid.Empty, taskProgress, taskEnd, groupProgress, groupEnd, estimatedTime, false, false, false)
        {}

        /// <summary>
        /// Values are stored unchecked; nothing keeps TaskProgress at or below TaskEnd or
        /// GroupProgress at or below GroupEnd, and a null end marks a task or group with no known
        /// end.
        /// </summary>
        public ProgressEventArgs(Guid activityId, long taskProgress, long? taskEnd, long groupProgress, long? groupEnd, TimeSpan? estimatedTime, bool canCancel, bool canSuspend, bool canResume)
        {
            ActivityId = activityId;
            TaskProgress = taskProgress;
            TaskEnd = taskEnd;
            GroupProgress = groupProgress;
            GroupEnd = groupEnd;
            EstimatedTime = estimatedTime;
            CanCancel = canCancel;
            CanSuspend = canSuspend;
            CanResume = canResume;
        }

        /// <summary>
        /// Creates an eventdata object based on the subscriptionHandle and the additional parameters in the class
        /// </summary>
        /// <param name="subscriptionHandle">subscription handle of the spesific subscription</param>
        public override EventData CreateEventData(long subscriptionHandle)
        {
            // Each subscriber gets its own event data carrying its handle, built from these same
            // arguments.
            return new ProgressChangedData(subscriptionHandle, this);
        }
    }
}
