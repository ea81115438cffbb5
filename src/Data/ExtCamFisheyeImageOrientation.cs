using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Orientation of a single external camera fisheye image (see Control.FisheyeImage).
    /// </summary>
    [DataContract]
    public class ExtCamFisheyeImageOrientation
    {
    }
}
