using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Gives the option to run on the CPU devices only.
    /// </summary>
    public class SelectOpenClDeviceIntelCpu : SelectOpenClDeviceDefault
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IEnumerable<OpenClDevice> GetSelectedDeviceList(IEnumerable<OpenClDevice> deviceList)
        {
            // Keeps only CPU devices (priority 2); the result is empty when none exist.
            var selList = deviceList.OrderBy(GetPriority).ThenBy(a => a.Index).Where(a => GetPriority(a) == 2);
            return selList;
        }
    }
}
