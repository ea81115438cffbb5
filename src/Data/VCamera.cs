using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Orientation model of the external (fisheye) camera, as the ExtCam field orientation
    /// requests and results carry it.
    /// </summary>
    [DataContract]
    public class VCamera
    {
    }
}
