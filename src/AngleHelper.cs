namespace Alrinor.Scanning
{
  using System;
  using System.Linq;
  using System.Runtime.CompilerServices;

  /// <summary>
  /// Offers static functions for angle calculations and angle conversions.
  /// </summary>
  public class AngleHelper
  {
    /// <summary>
    /// Convert an angle given in radian into the corresponding angle in radian
    /// that lies in the range from zero to two pi radian.
    /// </summary>
    /// <param name="radian">Angle to convert</param>
    /// <returns>The converted angle</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static double ConvertToUnsignedRadian(double radian)
    {
      // The angle is quantized to 2 pi / 2^32 before wrapping, so even in-range inputs can change
      // in the last digits.
      Angle angle = Angle.FromRadian(radian);
      return angle.UnsignedCircle.Radian;
    }

    /// <summary>
    /// Convert an angle given in radian into the corresponding angle in radian
    /// that lies in the range from zero to two pi radian.
    /// </summary>
    /// <param name="radian">Angle to convert</param>
    /// <returns>The converted angle</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float ConvertToUnsignedRadian(float radian)
    {
      // The float widens to double, and only the result is narrowed back to float.
      Angle angle = Angle.FromRadian(radian);
      return (float)angle.UnsignedCircle.Radian;
    }

    /// <summary>
    /// Convert an angle given in radian into the corresponding angle in radian
    /// that lies in the range from minus pi to plus pi radian.
    /// </summary>
    /// <param name="radian">Angle to convert</param>
    /// <returns>The converted angle</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static double ConvertToSignedRadian(double radian)
    {
      // The result lies from -pi inclusive up to +pi exclusive, so an input of exactly pi returns
      // -pi.
      Angle angle = Angle.FromRadian(radian);
      return angle.SignedCircle.Radian;
    }

    /// <summary>
    /// Convert an angle given in radian into the corresponding angle in radian
    /// that lies in the range from minus pi to plus pi radian.
    /// </summary>
    /// <param name="radian">Angle to convert</param>
    /// <returns>The converted angle</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float ConvertToSignedRadian(float radian)
    {
      Angle angle = Angle.FromRadian(radian);
      return (float)angle.SignedCircle.Radian;
    }

    /// <summary>
    /// Calculate the angular distance of the angle compared with regards to the
    /// reference angle {that means calculate an angle diff = compared - reference}.
    /// The result angle will aways be in the range of -180 .. 180 degree. This
    /// range is also in consistency with the rotation direction regards to the
    /// rotation direction of the z-axis and the rotation direction has been 
    /// defined.
    /// </summary>
    /// <param name="reference">Reference angle</param>
    /// <param name="compared">Angle to compare</param>
    /// <returns>The angle diff calculated by the angle {compared} minus the
    /// angle {reference}. The result will be converted into the range of
    /// -pi to +pi radian.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static double RadianDiffInPosRotDir(double reference, double compared)
    {
      // The difference wraps through the 32-bit turn, so it takes the short way around. Example:
      // reference 350 degrees and compared 10 degrees gives +20 degrees rather than -340.
      Angle deltaAngle = Angle.FromRadian(compared) - Angle.FromRadian(reference);
      return deltaAngle.SignedCircle.Radian;
    }

    /// <summary>
    /// Calculate the angular distance of the angle compared with regards to the
    /// reference angle {that means calculate an angle diff = compared - reference}.
    /// The result angle will aways be in the range of -180 .. 180 degree. This
    /// range is also in consistency with the rotation direction regards to the
    /// rotation direction of the z-axis and the rotation direction has been 
    /// defined.
    /// </summary>
    /// <param name="reference">Reference angle</param>
    /// <param name="compared">Angle to compare</param>
    /// <returns>The angle diff calculated by the angle {compared} minus the
    /// angle {reference}. The result will be converted into the range of
    /// -pi to +pi radian.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float RadianDiffInPosRotDir(float reference, float compared)
    {
      // Same wrapping as the double overload, with the inputs widened to double first.
      Angle deltaAngle = Angle.FromRadian(compared) - Angle.FromRadian(reference);
      return (float)deltaAngle.SignedCircle.Radian;
    }

    /// <summary>
    /// Convert an angle given in radian into the corresponding angle in degree.
    /// </summary>
    /// <param name="radian">Angle to convert</param>
    /// <returns>The converted angle</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static double Rad2Deg(double radian)
    {
      // The conversion passes through the fixed-point encoding, so the result is quantized to 360
      // / 2^32 degrees and is not wrapped.
      return Angle.FromRadian(radian).Degree;
    }

    /// <summary>
    /// Convert an angle given in degree into the corresponding angle in radian.
    /// </summary>
    /// <param name="degree">Angle to convert</param>
    /// <returns>The converted angle</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static double Deg2Rad(double degree)
    {
      // The result is quantized to the encoding resolution and is not wrapped into any range.
      return Angle.FromDegree(degree).Radian;
    }

    /// <summary>
    /// Convert an angle given in Arc Sec into the corresponding angle in radian.
    /// </summary>
    /// <param name="arcsec">Angle to convert in ArcSec. Positive and negative 
    /// ArcSecs are allowed.</param>
    /// <returns>The converted angle in radian</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static double ArcSec2Rad(double arcsec)
    {
      // FromArcSec rejects negative values, so the magnitude is converted and the sign is
      // reapplied. Zero yields 0 through Math.Sign.
      return Math.Sign(arcsec) * Angle.FromArcSec(Math.Abs(arcsec)).Radian;
    }

    /// <summary>
    /// Convert an angle given in radian into the corresponding angle in arc sec.
    /// </summary>
    /// <param name="radian">Angle to convert in radian. Positive and negative 
    /// radian are allowed. </param>
    /// <returns>The converted angle in ArcSec</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static double Rad2ArcSec(double radian)
    {
      // 3600 arc seconds per degree. Negative input keeps its sign here because FromRadian has no
      // sign check.
      return Angle.FromRadian(radian).Degree * 3600.0;
    }
  }
}
