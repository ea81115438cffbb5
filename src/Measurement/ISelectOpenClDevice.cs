/*
 * Ranks OpenCL devices by a priority value and reduces a device list to the selected devices.
 */
using System.Collections.Generic;

namespace Alrinor.Scanning.Measurement
{
    public interface ISelectOpenClDevice
    {
        uint GetPriority(OpenClDevice device);

        IEnumerable<OpenClDevice> GetSelectedDeviceList(IEnumerable<OpenClDevice> deviceList);
    }
}
