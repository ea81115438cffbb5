using System.ServiceModel;

namespace Alrinor.Scanning.Control
{
    /// <summary>
    /// Scanner control service, reached through ScanControlFactory. Only operations whose
    /// messages this folder's contracts define are declared; events go through IEventService.
    /// </summary>
    [ServiceContract]
    public interface IScanControl
    {
        [OperationContract]
        ScanControlState GetScanControlState();

        [OperationContract]
        ScannerConfiguration GetScannerConfiguration();

        [OperationContract]
        void SetScannerConfiguration(ScannerConfiguration configuration);

        [OperationContract]
        SystemInfo GetSystemInfo();

        [OperationContract]
        PowerInfo GetPowerInfo();

        /// <summary>
        /// Streamed upload; the file name and length travel as message headers.
        /// </summary>
        [OperationContract]
        void UploadFirmware(UploadFirmwareObject firmware);
    }
}
