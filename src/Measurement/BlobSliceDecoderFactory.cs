namespace Alrinor.Scanning.Measurement
{
  using System.IO;
  using System.Runtime.CompilerServices;

  /// <summary>Factory for blob slice decoder.</summary>
  /// <remarks>It is implemented as a multicall, because output of an LWPO may spread over multiple BlobSlices (PI_BlobSlice).
  /// This class separates creation of <see cref="IBlobSliceDecoder"/> from <see cref="LwpoFormatter"/>.</remarks>
  public class BlobSliceDecoderFactory
  {

    /// <summary>Creates a blobSliceDecoder - typically at the beginning of decoding of a Lwpo</summary>
    /// <param name="blobSliceStream">Stream containing the BlobSliceData - may be null</param>
    /// <param name="binType">Type of binary in the stream</param>
    /// <returns>Decoder for <paramref name="blobSliceStream"/>, or null if the stream is null.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static T Create<T>(Stream blobSliceStream, BinaryType binType) where T : class, IBlobSliceDecoder
    {
      // A null stream yields null for any binary type; the type is not checked in that case.
      if (blobSliceStream == null)
      {
        return null;
      }

      switch (binType)
      {
          case BinaryType.C10Range:
              // The "as T" cast returns null, not an exception, when the created decoder is not
              // assignable to T.
              return new Scanning.Measurement.C10Format.C10RangeBlobSliceDecoder(blobSliceStream, binType) as T;
          case BinaryType.P20RangeRaw:
          case BinaryType.P20Range:
          case BinaryType.P20RangeOri:
          case BinaryType.P20Profiler:
              return new P20RangeBlobSliceDecoder(blobSliceStream, binType) as T;
          case BinaryType.C10Image:
              // The C10 image decoder is the only one built without the binary type.
              return new Scanning.Measurement.C10Format.C10ImageBlobSliceDecoder(blobSliceStream) as T;
          case BinaryType.P20Image:
          case BinaryType.P20ImageCompressed:
          case BinaryType.ExtCamImage:
          case BinaryType.P20ImageHdrCompressed:
              return new P20ImageBlobSliceDecoder(blobSliceStream, binType) as T;
          default:
              // Any binary type not listed, including values added to the enum later, is rejected
              // as invalid data.
              throw new InvalidDataException("binType");
      }
    }
  }
}
