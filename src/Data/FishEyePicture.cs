using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// A stored picture of the external (fisheye) camera, held by ImageScanExtCamResult.
    /// </summary>
    [DataContract]
    public class FishEyePicture
    {
    }
}
