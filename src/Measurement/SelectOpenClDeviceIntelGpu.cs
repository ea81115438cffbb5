using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// For devices with Intel iGPU and a discrete GPU, give the option to run on the iGPU (Intel specific).
    /// </summary>
    public class SelectOpenClDeviceIntelGpu : SelectOpenClDeviceDefault
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<OpenClDevice> GetSelectedDeviceList(IEnumerable<OpenClDevice> deviceList)
        {
            // Keeps only priority 1 devices, i.e. GPUs on platforms other than NVIDIA or AMD; may
            // be empty.
            var selList = deviceList.OrderBy(GetPriority).ThenBy(a => a.Index).Where(a => GetPriority(a) == 1);
            return selList;
        }
    }
}
