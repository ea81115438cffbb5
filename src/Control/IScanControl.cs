using System.ServiceModel;

namespace Alrinor.Scanning.Control
{
    /// <summary>
    /// Scanner control service, reached through ScanControlFactory. No code calls an operation on
    /// it; only the operation that this folder's message contract evidences is declared (WCF
    /// refuses a contract without one). Events go through IEventService.
    /// </summary>
    [ServiceContract]
    public interface IScanControl
    {
        /// <summary>
        /// Streamed upload; the file name and length travel as message headers.
        /// </summary>
        [OperationContract]
        void UploadFirmware(UploadFirmwareObject firmware);
    }
}
