/*
 * Holds a storage location and its disk information as values set only at construction.
 * CreateEventData turns them into DiskInfoChangedData for a given subscription handle, and that
 * data can rebuild an equivalent argument object.
 */
namespace Alrinor.Scanning.Measurement
{
  #region #using Directives

  using System.Runtime.CompilerServices;

  using Alrinor.Scanning.Data;

  #endregion

  public class DiskInfoChangedEventArgs : PxxEventArgs
  {
    #region Constructors and Destructors

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DiskInfoChangedEventArgs(StorageLocation location, DiskInfo diskInfo)
    {
      this.Location = location;
      this.DiskInfo = diskInfo;
    }

    #endregion

    #region Public Properties

    public StorageLocation Location { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    public DiskInfo DiskInfo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    #endregion

    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override EventData CreateEventData(long subscriptionHandle)
    {
      // The handle goes to the EventData base, while this instance is passed only so its two
      // properties can be copied.
      return new DiskInfoChangedData(subscriptionHandle, this);
    }

    #endregion
  }
}
