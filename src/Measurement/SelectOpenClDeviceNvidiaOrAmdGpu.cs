using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Gives the option to run on nvidia or amd GPU devices only.
    /// </summary>
    public class SelectOpenClDeviceNvidiaOrAmdGpu : SelectOpenClDeviceDefault
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<OpenClDevice> GetSelectedDeviceList(IEnumerable<OpenClDevice> deviceList)
        {
            // Keeps only priority 0 devices on NVIDIA or AMD platforms; an empty list means no
            // such GPU was found.
            var selList = deviceList.OrderBy(GetPriority).ThenBy(a => a.Index).Where(a => GetPriority(a) == 0);
            return selList;
        }
    }
}
