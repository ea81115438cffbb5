using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning
{
    /// <summary>
    /// The <see cref="Progress"/> class allows for informing progress about time-consuming or repetitive tasks.<para> Besides informing the
    ///     progress and estimated remaining time in relation to an upper bound, the class also supports cancellation and suspension if the
    ///     underlying task supports these functionalities.</para></summary>
    [DataContract]
    [KnownType(typeof(Progress))]
    public class Progress
    {
        /// <summary>
        /// Gets a value indicating whether a suspension of this task is possible and meaningful.
        /// </summary>
        [DataMember]
        public bool CanSuspend
        {
            // The state properties have private or internal setters and are changed only through
            // the locked Set and Reset methods below.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether a resume of this task is possible and meaningful.
        /// </summary>
        [DataMember]
        public bool CanResume
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether a cancellation of this task is possible and meaningful.<para> If <c>CanCancel==true</c> it is
        ///     possible to request cancellation of this running task. Note that this does not guarantee that the operation will
        ///     actually succeed.</para></summary>
        [DataMember]
        public bool CanCancel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// Gets the end of the task progress, or null if the task has no defined progress end.
        /// </summary>
        [DataMember]
        public Int64? TaskEnd
        {
            // A null TaskEnd means progress has no upper bound, so a percentage cannot be derived
            // from TaskProgress.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// Gets the progress of this task.
        /// </summary>
        [DataMember]
        public Int64 TaskProgress
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// Gets the estimated time required to complete a task, if known.
        /// </summary>
        [DataMember]
        public TimeSpan? EstimatedTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// Gets a description of operation being undertaken.
        /// </summary>
        [DataMember]
        public String Info
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set;
        }

        ///<summary>
        /// Resets pass-related progress records.<para> This function is intended for re-use of progress instances.</para>
        ///</summary>
        ///<param name="progressEnd">Total progress of a task or null if the task has no defined progress end.
        ///</param>
        ///<param name="estimatedTime">Estimated total time of the task.
        ///</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ResetProgress(Int64? progressEnd, TimeSpan? estimatedTime)
        {
            // All mutators lock on the instance itself, so any other code that locks the same
            // Progress object contends with them. The four fields are reset under one lock so that
            // a reader under the same lock never sees a new end paired with the old progress.
            lock (this)
            {
                // LastEventProgress is cleared as well, so that subclasses comparing against it
                // start the new pass from zero instead of from the previous pass.
                LastEventProgress = 0;
                TaskProgress = 0;
                TaskEnd = progressEnd;
                EstimatedTime = estimatedTime;
            }
        }

        /// <summary>
        /// The last update progress.
        /// </summary>
        protected Int64 LastEventProgress;

        /// <summary>
        /// The value is stored as given: it is not checked against TaskEnd or against previous
        /// progress, and it can go backwards. Subclasses may override this method, and they must
        /// take the same lock to stay consistent with ResetProgress.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void SetTaskProgress(Int64 value)
        {
            lock (this)
            {
                TaskProgress = value;
            }
        }

        /// <summary>
        /// Info has an internal setter, so code outside this assembly can change it only through
        /// this locked method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetInfo(String info)
        {
            lock (this)
            {
                Info = info;
            }
        }

        /// <summary>
        /// All three flags are replaced together, so a flag missing from controlFlags is cleared
        /// rather than kept. ControlFlags.None disables cancel, suspend and resume.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetControlFlags(ControlFlags controlFlags)
        {
            lock (this)
            {
                CanCancel = controlFlags.HasFlag(ControlFlags.CanCancel);
                CanSuspend = controlFlags.HasFlag(ControlFlags.CanSuspend);
                CanResume = controlFlags.HasFlag(ControlFlags.CanResume);
            }
        }

        /// <summary>
        /// Progress control flags.
        /// </summary>
        [Flags]
        public enum ControlFlags
        {
            /// <summary>
            /// No flags set.
            /// </summary>
            None = 0,

            /// <summary>
            /// Cancellation
            /// </summary>
            CanCancel = 1 << 0,

            /// <summary>
            /// Suspension
            /// </summary>
            CanSuspend = 1 << 1,

            /// <summary>
            /// Resumption
            /// </summary>
            CanResume = 1 << 2
        }
    }
}
