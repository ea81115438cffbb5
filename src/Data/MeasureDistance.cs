using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Alrinor.Scanning.Measurement;
using RangeScanMode = Alrinor.Scanning.Measurement.RangeScanMode;

namespace Alrinor.Scanning.Data
{

    /// <summary>
    /// This type contains scan settings for a distance measurement.
    /// </summary>
    /// <remarks>
    /// This class is supposed to be immutable, since it is used as a value object. <para/>
    /// <b>Please note</b>:
    /// Distance measurement and scanning measurement are separate activities. If at some point
    /// distance measurements are to be performed automatically as part of a scanning measurement,
    /// the domain model still has to be changed accordingly.
    /// </remarks>
  [DataContract]
  public class MeasureDistance : Activity
  {
      /// <summary>
      /// Setup <see cref="MeasureDistance"/> instance.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public MeasureDistance(Direction direction, Face face, EnvironmentalCorrection environmentalCorrection,
                           RangeScanMode rangeScanMode, int numberOfSamples = 1)
      : this (Guid.NewGuid(), direction, face, environmentalCorrection, rangeScanMode, numberOfSamples)
    {
    }


      /// <summary>
    /// Setup <see cref="MeasureDistance"/> instance.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public MeasureDistance(Direction direction, Face face, int numberOfSamples = 1)
      : this(Guid.NewGuid(),direction, face, EnvironmentalCorrection.LsaCorrection, RangeScanMode.Speed, numberOfSamples)
    {
    }


    /// <summary>
    /// Creates measure distance request instance.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal MeasureDistance(Guid id, Direction direction, Face face, EnvironmentalCorrection environmentalCorrection, RangeScanMode rangeScanMode, int numberOfSamples = 1)
      : base (id)
    {
      Direction = direction;
      NumberOfSamples = numberOfSamples;
      Face = face;
      EnvironmentalCorrection = environmentalCorrection;
      RangeScanMode = rangeScanMode;
    }


    /// <summary>
    /// Direction of distance measurement
    /// </summary>
    [DataMember]
    public Direction Direction { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    /// <summary>
    /// Face of distance measurement
    /// </summary>
    [DataMember]
    public Face Face { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] internal set; }

    /// <summary>
    /// Number of samples which are taken during distance measurment.
    /// </summary>
    [DataMember]
    public int NumberOfSamples { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    /// <summary>
    /// Range scan mode of distance measurment.
    /// </summary>
    [DataMember]
    public RangeScanMode RangeScanMode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }


    /// <summary>
    /// Environmental correction to measurements.
    /// </summary>
    [DataMember]
    public EnvironmentalCorrection EnvironmentalCorrection { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }


    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Accept(IActivityVisitor visitor)
    {
      visitor.Visit(this);
    }
  }


  [DataContract]
  public class MeasureDistanceResult : Result
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public MeasureDistanceResult(Guid resultId, Guid executionContext, Guid projectId, Guid setupId, Guid activityId, DateTime begin)
      : base (resultId, executionContext, projectId, setupId, activityId, begin, "")
    {
    }


    /// <summary>
    /// Fills the result from the sampled vectors and returns how many had a positive distance; that
    /// count is 0 when none did.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal int CalculateDirection(Vector[] vectors)
    {
      // An empty or null array is a caller error, whereas an array with no valid samples is a
      // normal outcome that zeroes the result.
      if (vectors == null || vectors.Length == 0)
      {
        throw new System.ArgumentException("vectors");
      }

      // Samples with zero or negative distance count as failed measurements and take no part in
      // any statistic.
      Vector[] validVectors = vectors.Where(vector => vector.Distance > 0).ToArray();
      int n = validVectors.Count();
      if (n == 0)
      {
        Distance = 0.0;
        Direction = new Direction(0, 0);
        AzStdDev = 0;
        ElStdDev = 0;
        DistanceStdDev = 0;
        return 0;
      }

      var distances = (from v in validVectors select v.Distance ).OrderByDescending(d => d).ToList();
      // With the list sorted in descending order, index Count/2 is the middle for an odd count and
      // the lower of the two middle values for an even count, e.g. distances 9, 7, 5, 3 give index
      // 2, the value 5.
      var medDist = distances.ElementAt(distances.Count() / 2);

      Distance = medDist;
      // A plain arithmetic mean of the angles; samples lying on either side of a wraparound point
      // average to a direction between them, not next to them.
      double azAverage = validVectors.Average(v => v.Direction.Az);
      double elAverage = validVectors.Average(v => v.Direction.El);
      Direction = new Direction(azAverage, elAverage);
     
      double azStdDev = 0;
      double elStdDev = 0;
      double distStdDev = 0;
      foreach (var vd in validVectors)
      {
        azStdDev += (vd.Direction.Az - azAverage) * (vd.Direction.Az - azAverage);
        elStdDev += (vd.Direction.El - elAverage) * (vd.Direction.El - elAverage);
        // The distance spread is measured about the median, not the mean, so it is never smaller
        // than the ordinary standard deviation.
        distStdDev += (vd.Distance - medDist) * (vd.Distance - medDist);
      }
      // Divides by n rather than n minus one, so a single valid sample gives a spread of 0.
      azStdDev = Math.Sqrt(azStdDev/n);
      elStdDev = Math.Sqrt(elStdDev/n);
      distStdDev = Math.Sqrt(distStdDev / n);
      AzStdDev = azStdDev;
      ElStdDev = elStdDev;
      DistanceStdDev = distStdDev;
      return n;
    }


    [DataMember]
    public Direction Direction { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] internal set; }

    [DataMember]
    public double Distance
    { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] internal set; }

    [DataMember]
    public double AzStdDev { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    [DataMember]
    public double ElStdDev { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    [DataMember]
    public double DistanceStdDev { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
  }
}
