/*
 * Represents a point relative to a sensor in polar form (azimuth, elevation, distance) and
 * Cartesian form (X, Y, Z), computing whichever form the caller did not supply. The polar
 * constructors and FromAzElDist derive X, Y and Z, while the private Cartesian constructor behind
 * FromXYZ derives Distance and Direction, and VectorOrigin records which form was given. Average
 * works on Cartesian components and rebuilds its result through FromXYZ. The == operator compares
 * components after rounding them to float, while Equals and GetHashCode use exact doubles.
 */
#region

using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

#endregion

namespace Alrinor.Scanning
{
  /// <summary>
  /// Vector relative to sensor.
  /// </summary>
  [DataContract]
  public sealed class SensorVector
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public SensorVector(SensorDirection direction, double distance)
    {
      if (direction == null)
      {
        throw new ArgumentNullException("direction");
      }

      VectorOrigin = DataOrigin.Polar;

      Direction = direction;
      Distance = distance;

      // d is the length of the projection onto the horizontal plane, and azimuth is measured from
      // +Y toward +X. For example, el 0, az π/2 and distance 10 give d 10, Z 0, X 10 and Y about
      // 0.
      double d = Math.Cos(direction.El)*Distance;

      Z = Math.Sin(direction.El)*Distance;
      X = Math.Sin(direction.Az)*d;
      Y = Math.Cos(direction.Az)*d;
    }

    /// <summary>
    /// Constructs a sensor vector from sensor direction and distance.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public SensorVector(SensorDirection direction, Distance distance)
      : this(direction, distance.Meters)
    {
      return;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private SensorVector(double x, double y, double z)
    {
      X = x;
      Y = y;
      Z = z;

      VectorOrigin = DataOrigin.Carthesian;

      // Atan2 takes X first, so the azimuth runs from +Y toward +X and matches the polar
      // constructor.
      var az = Math.Atan2(X, Y);

      Distance = Math.Sqrt((X*X) + (Y*Y) + (Z*Z));

      // A zero distance would make Z/Distance NaN, so elevation falls back to 0. Atan2(0, 0) is
      // also 0, so the origin gets direction (0, 0).
      var el = Distance == 0 ? 0 : Math.Asin(Z/Distance);

      Direction = new SensorDirection(az, el);
    }

    #region Properties


    [DataMember]
    public DataOrigin VectorOrigin { get; private set; }

    [DataMember]
    public double Distance { get; private set; }

    [DataMember]
    public double X { get; private set; }

    [DataMember]
    public double Y { get; private set; }

    [DataMember]
    public double Z { get; private set; }

    [DataMember]
    public SensorDirection Direction { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static SensorVector FromXYZ(double x, double y, double z)
    {
      return new SensorVector(x, y, z);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static SensorVector FromAzElDist(double az, double el, double dist)
    {
      return new SensorVector(new SensorDirection(az, el), dist);
    }

    public double HorizontalDistance
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return Math.Sqrt((X*X) + (Y*Y));
      }
    }

    #endregion

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static SensorVector Average(params SensorVector[] vectors)
    {
      // Averaging is done in Cartesian space, so (1,0,0) and (0,1,0) give (0.5,0.5,0), whose
      // distance is about 0.707 even though both inputs had distance 1. An empty array gives 0
      // divided by 0, which is NaN in every component.
      var avgX = (from v in vectors select v.X).Sum()/vectors.Length;
      var avgY = (from v in vectors select v.Y).Sum()/vectors.Length;
      var avgZ = (from v in vectors select v.Z).Sum()/vectors.Length;

      return FromXYZ(avgX, avgY, avgZ);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static SensorVector Average(SensorVector vector1, SensorVector vector2)
    {
      // A null input returns the other vector unchanged, and if both are null the result is null.
      if (vector1 == null)
      {
        return vector2;
      }

      if (vector2 == null)
      {
        return vector1;
      }

      return Average(new[] { vector1, vector2 });
    }

    #region Equals

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool operator ==(SensorVector a, SensorVector b)
    {
      // ReferenceEquals is used so the null checks do not call back into this operator.
      var aNull = ReferenceEquals(null, a);
      var bNull = ReferenceEquals(null, b);

      if (aNull || bNull)
      {
        // This is true only when both are null.
        return aNull == bNull;
      }

      // Float comparison in order to ignore small differences.
      return (float)a.X == (float)b.X &&
             (float)a.Y == (float)b.Y &&
             (float)a.Z == (float)b.Z &&
             (float)a.Distance == (float)b.Distance &&
             a.Direction == b.Direction;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool operator !=(SensorVector a, SensorVector b)
    {
      return !(a == b);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool Equals(SensorVector other)
    {
      // Unlike ==, this compares exact doubles, which keeps it consistent with GetHashCode. Two
      // vectors that are equal under == can still differ here.
      return Distance.Equals(other.Distance) &&
             X.Equals(other.X) &&
             Y.Equals(other.Y) &&
             Z.Equals(other.Z) &&
             Equals(Direction, other.Direction);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj))
      {
        return false;
      }

      if (ReferenceEquals(this, obj))
      {
        return true;
      }

      return obj is SensorVector && Equals((SensorVector)obj);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override int GetHashCode()
    {
      unchecked
      {
        int hashCode = 0;

        // Each step multiplies the running hash by 397 and XORs in the next field, so the order of
        // the fields affects the result.
        hashCode = (hashCode * 397) ^ Distance.GetHashCode();
        hashCode = (hashCode * 397) ^ X.GetHashCode();
        hashCode = (hashCode * 397) ^ Y.GetHashCode();
        hashCode = (hashCode * 397) ^ Z.GetHashCode();
        hashCode = (hashCode * 397) ^ (Direction != null ? Direction.GetHashCode() : 0);

        return hashCode;
      }
    }

    #endregion

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string ToString()
    {
      // Only the Cartesian components are printed, each wrapped as a Distance in meters.
      return string.Format("XSen:{0} YSen:{1} ZSen:{2}", Alrinor.Scanning.Distance.FromMeters(X), Alrinor.Scanning.Distance.FromMeters(Y), Alrinor.Scanning.Distance.FromMeters(Z));
    }
  }
}
