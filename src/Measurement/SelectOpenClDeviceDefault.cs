using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Description of one OpenCL compute device, ranked by ISelectOpenClDevice implementations.
    /// </summary>
    public class OpenClDevice
    {
        #region Properties
        public uint Index{
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
            }


        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
        

        public AcFilters.DeviceType Type
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }


        public string Platform
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        #endregion
    }


    /// <summary>
    /// The default behavior on what device to use for AcFilters in an A66 scanner.
    /// Overwrite this type to implement logic for other devices than A66.
    /// </summary>
    public class SelectOpenClDeviceDefault : ISelectOpenClDevice
    {
        /// <summary>
        /// Lower value means preferred: 0 for NVIDIA or AMD platforms, 1 for other GPUs, 2 for CPU.
        /// The CPU check comes first so a CPU device on those platforms still ranks last.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint GetPriority(OpenClDevice device)
        {
            if (device.Type == AcFilters.DeviceType.CPU)
                return 2;   // Lowest priority: CPU
            // Platform must not be null for non-CPU devices, or StartsWith throws.
            if (device.Platform.StartsWith("nvidia", System.StringComparison.InvariantCultureIgnoreCase) ||
                 device.Platform.StartsWith("amd", System.StringComparison.InvariantCultureIgnoreCase))
                return 0;   // Highest priority: GPU, nvidia or amd GPU
            return 1; //Medium priority: other GPU (Intel)
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual IEnumerable<OpenClDevice> GetSelectedDeviceList(IEnumerable<OpenClDevice> deviceList)
        {
            // Ties within a priority are broken by device index, giving a stable, repeatable
            // order.
            return deviceList.OrderBy(GetPriority).ThenBy(a => a.Index);
        }
    }
}
