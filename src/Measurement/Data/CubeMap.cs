namespace Alrinor.Scanning.Measurement.Data
{
  using System.Runtime.CompilerServices;


  /// <summary>
  /// The cube map represents 6 images of the size resolution × resolution and which 
  /// corresponds to the six cube faces. A point in the cube map is addressed by two 
  /// coordinates, u and v. Thereby, (u, v) = (0, 0) is the center of the cube face. 
  /// </summary>
  public class CubeMap
  {
    /// <summary>
    ///    A cube map has exactly six faces.
    /// </summary>
    public const int NumOfFaces = 6;

    /// <summary>
    ///  Matrix of pixels of each cubemap face.
    /// </summary>
    private readonly PixelMatrix[] _faces;

    /// <summary>
    /// Every face gets the same square size and pixel format; faces are never swapped out
    /// afterwards, only resized in place.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CubeMap(uint resolution, PixelFormat pixelFormat)
    {
      _faces = new PixelMatrix[NumOfFaces];

      for (int faceIdx = 0; faceIdx < NumOfFaces; faceIdx++)
      {
        _faces[faceIdx] = new PixelMatrix(resolution, resolution, pixelFormat);
      }
    }

    /// <summary>
    /// Yields six empty faces with an undefined format, to be sized later through Resize.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CubeMap()
      : this(0, PixelFormat.Undefined)
    {
    }


    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Resize(uint resolution, PixelFormat pixelFormat)
    {
      for (int faceIdx = 0; faceIdx < NumOfFaces; faceIdx++)
      {
        _faces[faceIdx].Resize(resolution, resolution, pixelFormat);
      }
    }


    /// <summary>
    /// Face indices run from 0 to NumOfFaces minus one; any other index throws.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public PixelMatrix Face(int faceIdx)
    {
      return _faces[faceIdx];
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int RawDataSizeInBytes()
    {
      // Assumes all faces share one size, which holds because the constructor and Resize always
      // set all six alike; face 0 stands for the rest.
      return NumOfFaces*_faces[0].CalculatePixelMatrixSizeInBytes();
    }
  }
}
