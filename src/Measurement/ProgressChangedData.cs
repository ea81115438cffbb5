/*
 * Carries a progress event as a data contract. The constructor copies every value of a
 * ProgressEventArgs into serializable properties, and EventArgs rebuilds a ProgressEventArgs from
 * them on each read. The subscription handle goes to the base EventData. The properties have
 * private setters, so outside code sees the values fixed at construction.
 */
using System.Runtime.Serialization;
using System;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement
{
  [DataContract]
  public class ProgressChangedData : EventData
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ProgressChangedData(long subscriptionHandle, ProgressEventArgs eventArgs) : base(subscriptionHandle)
    {
      // A null eventArgs throws NullReferenceException here, before any property is set.
      ActivityId = eventArgs.ActivityId;
      TaskProgress = eventArgs.TaskProgress;
      TaskEnd = eventArgs.TaskEnd;
      GroupProgress = eventArgs.GroupProgress;
      GroupEnd = eventArgs.GroupEnd;
      EstimatedTime = eventArgs.EstimatedTime;
      CanCancel = eventArgs.CanCancel;
      CanSuspend = eventArgs.CanSuspend;
      CanResume = eventArgs.CanResume;
    }


    [DataMember]
    public Guid ActivityId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    [DataMember]
    public long TaskProgress { [MethodImpl(MethodImplOptions.NoInlining)]  get; [MethodImpl(MethodImplOptions.NoInlining)]  private set; }

    /// <summary>
    /// Unlike TaskProgress this is nullable; a null is copied in and passed back unchanged by
    /// EventArgs.
    /// </summary>
    [DataMember]
    public long? TaskEnd { [MethodImpl(MethodImplOptions.NoInlining)]  get; [MethodImpl(MethodImplOptions.NoInlining)]  private set; }

    [DataMember]
    public long GroupProgress { [MethodImpl(MethodImplOptions.NoInlining)]  get; [MethodImpl(MethodImplOptions.NoInlining)]  private set; }

    [DataMember]
    public long? GroupEnd { [MethodImpl(MethodImplOptions.NoInlining)]  get; [MethodImpl(MethodImplOptions.NoInlining)]  private set; }

    [DataMember]
    public TimeSpan? EstimatedTime { [MethodImpl(MethodImplOptions.NoInlining)]  get; [MethodImpl(MethodImplOptions.NoInlining)]  private set; }

    [DataMember]
    public bool CanCancel { [MethodImpl(MethodImplOptions.NoInlining)]  get; [MethodImpl(MethodImplOptions.NoInlining)]  private set; }

    [DataMember]
    public bool CanSuspend { [MethodImpl(MethodImplOptions.NoInlining)]  get; [MethodImpl(MethodImplOptions.NoInlining)]  private set; }

    [DataMember]
    public bool CanResume { [MethodImpl(MethodImplOptions.NoInlining)]  get; [MethodImpl(MethodImplOptions.NoInlining)]  private set; }

    /// <summary>
    /// Each read builds a new ProgressEventArgs instance. The arguments are positional, so their
    /// order must stay aligned with the ProgressEventArgs constructor's parameters.
    /// </summary>
    public override EventArgs EventArgs
    { [MethodImpl(MethodImplOptions.NoInlining)]  get { return new ProgressEventArgs(ActivityId, 
            TaskProgress, TaskEnd, GroupProgress, GroupEnd, EstimatedTime, CanCancel, CanSuspend, CanResume); } }
  }
}
