/*
 * WCF service contract for managing storage services per port: list the available ports, start a
 * service with a storage path, stop it, query its binary RPC port, and shut down.
 */
using System.ServiceModel;
using System.ServiceModel.Security;
using Alrinor.Scanning.Data;

namespace Alrinor.Scanning.Measurement
{
    [ServiceContract()]
    public interface IStorageService
    {
        [OperationContract()]
        int[] GetAvailablePorts();

        [OperationContract()]
        StorageServiceError StartStoreService(int port, string storagePath);

        [OperationContract()]
        StorageServiceError StopStoreService(int port);

        [OperationContract()]
        int GetBinaryRpcPort(int port);

        [OperationContract()]
        void ShutDown();
    }
}
