/*
 * Builds the net.tcp endpoint address and a streamed, unsecured NetTcpBinding for the
 * ControlScanStore service. GetServiceUrl picks the URL scheme from the type of the binding it is
 * given.
 */
namespace Alrinor.Scanning.Data
{
    using System;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Factory class supporting a unified endpoint definition for the IControlAndStoreScanner
    /// </summary>
    public static class ControlScanStoreFactory
    {
        public static string GetServiceUrl(string address, Binding b)
        {
            // Uses the default port 10000.
            return GetServiceUrl(address, 10000, b);
        }

        public static string GetServiceUrl(string address, int port, Binding b)
        {
            // invalid input
            if (address == null)
            {
                return null;
            }

            // NetTcpBinding is the only binding type mapped to a scheme; any other binding throws.
            if (b is System.ServiceModel.NetTcpBinding)
            {
                return string.Format("net.tcp://{0}:{1}/{2}", address, port, "ControlScanStore");
            }

            throw new NotImplementedException();
        }

        public static Binding GetNetTcpBinding()
        {
            System.ServiceModel.NetTcpBinding b = new System.ServiceModel.NetTcpBinding();
            b.TransferMode = System.ServiceModel.TransferMode.Streamed;
            // Setting long.MaxValue means messages of any size are accepted.
            b.MaxReceivedMessageSize = long.MaxValue;
            b.Security.Mode = System.ServiceModel.SecurityMode.None;

            return b;
        }
    }
}
