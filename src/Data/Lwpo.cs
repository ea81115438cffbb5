namespace Alrinor.Scanning.Data
{
  using Alrinor.Scanning.Measurement;
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using System.Runtime.Serialization;
  using System.ServiceModel;

  /// <summary>Container. Defines big data which is represented by <see cref="BlobSlices"/>.</summary>
  /// <remarks>Volume: Serial (after workflow stage). PV: named after content.
  /// Serialized by <see cref="BlobSlices"/>.</remarks>
  [DataContract]
  public class Lwpo
  {
    /// <remarks/>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Lwpo(Guid resultId, LwpoType lwpoTypeId, uint crc32, BlobSliceData blobSliceData)
    {
      // All values are stored as given; no argument is checked for null or validity.
      this.ResultId = resultId;
      this.LwpoTypeId = lwpoTypeId;
      this.Crc32 = crc32;
      this.BlobSliceData = blobSliceData;
    }

    /// <remarks/>
    [DataMember]
    public Guid ResultId
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set;
    }

    /// <remarks/>
    [DataMember]
    public LwpoType LwpoTypeId
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set;
    }

    /// <remarks/>
    [DataMember]
    public uint Crc32
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set;
    }

    /// <summary>Stores binary data which is transferred from LWPC to Scanning DCM to STLM/MeasurementHw. Payload is 
    /// composed to <see cref="PointCloudGeometryProfilerData"/> in <see cref="PointCloudGeometryProfilerData.Compose"/>.</summary>
    [DataMember]
    public BlobSliceData BlobSliceData
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      // The setter is internal, unlike the private setters above, so code in the same assembly can
      // replace the payload after construction.
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal set;
    }
  }
}
