namespace Alrinor.Scanning.Measurement.Data
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Runtime.CompilerServices;

  public static class PixelMatrixExtension
  {
    /// <summary>Converts a range image, which is stored in a radial fashion, into a depth image.</summary>
    /// <param name="rangeFace">The range face or photo to convert. This is a extension</param>
    /// <returns>The converted depth face.</returns>
    [SuppressMessage("Design", "CA1062:Validateargumentsofpubliclyvisiblemethods")]
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static PixelMatrix ConvertFromRangeToDepth(this PixelMatrix rangeFace)
    {
      // The result has the same size and format as the input; every pixel is overwritten by the
      // loop.
      PixelMatrix returnValue = new PixelMatrix(rangeFace.Width, rangeFace.Height, rangeFace.Format);

      // do conversion only if the pixel format is 1 X 32 bit
      if (rangeFace.Format != PixelFormat.I_F32)
      {
        // Only single 32-bit float intensity pixels are converted; the result allocated above is
        // discarded.
        throw new NotSupportedException("ConvertFromRangeToDepth");
      }

      for (uint i = 0; i < returnValue.Height; i++)
      {
        for (uint j = 0; j < returnValue.Width; j++)
        {
          // The output offset is also used for reading the input, which is valid because both
          // matrices share size and format.
          int iOffset = (int)returnValue.CalculatePixelOffsetInBytes(j, i);

          // Read range value from polar system
          var rangeValue = BitConverter.ToSingle(rangeFace.Data, iOffset);

          // calculate X and Y
          double fX = 2.0 * j / (returnValue.Width - 1u) - 1.0;
          // Pixel indices map linearly to -1..1; with a width or height of 1 the divisor is 0 and
          // the coordinate becomes NaN.
          double fY = 2.0 * i / (returnValue.Height - 1u) - 1.0;

          // Range is divided by the ray length, e.g. at a corner fX = fY = 1 so depth = range /
          // sqrt(3), about 0.577 of the range.
          double dRangeToDepth = rangeValue / Math.Sqrt((fX * fX + fY * fY + 1));

          // Write depth value
          BitConverter.GetBytes((float)dRangeToDepth).
                       CopyTo(returnValue.Data, iOffset);
        }
      }

      return returnValue;
    }

  }
}
