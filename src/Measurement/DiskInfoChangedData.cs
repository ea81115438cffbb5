/*
 * Carries a disk information change as event data tied to a subscription handle. The constructor
 * copies the location and disk info out of DiskInfoChangedEventArgs, and the EventArgs property
 * rebuilds such an argument object from them.
 */
namespace Alrinor.Scanning.Measurement
{
  #region #using Directives

  using System;
  using System.Runtime.Serialization;

  using Alrinor.Scanning.Data;

  #endregion

  /// <summary>
  ///   Event data indicating that the disk information of a storage location has changed.
  /// </summary>
  [DataContract]
  public class DiskInfoChangedData : EventData
  {
    #region Constructors and Destructors

    public DiskInfoChangedData(long subscriptionHandle, DiskInfoChangedEventArgs eventArgs) 
      : base(subscriptionHandle)
    {
      this.Location = eventArgs.Location;
      this.DiskInfo = eventArgs.DiskInfo;
    }

    #endregion

    #region Public Properties

    [DataMember]
    public StorageLocation Location { get; private set; }

    [DataMember]
    public DiskInfo DiskInfo { get; private set; }

    public override EventArgs EventArgs
    {
      get
      {
        // Each read creates a new instance rather than returning the argument object given to the
        // constructor.
        return new DiskInfoChangedEventArgs(this.Location, this.DiskInfo);
      }
    }

    #endregion
  }
}
