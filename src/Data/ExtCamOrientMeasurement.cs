using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// A ExtCamOrientMeasurement contains all result data of an external camera measurement
    /// </summary>
    [DataContract]
    public class ExtCamOrientMeasurement
    {
          /// <summary>
          /// Result of target scan
          /// </summary>
        [DataMember]
        public TargetScanResult TargetScanResult { get; set; }

          /// <summary>
          /// Result of the image scan
          /// </summary>
        [DataMember]
        public ImageScanExtCamResult ImageResult { get; set; }
    }
}
