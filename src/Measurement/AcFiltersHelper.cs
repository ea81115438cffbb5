/*
 * Wraps the AcFilters native filter library: it reports the library's version and API level,
 * builds a fixed filter parameter set and starts the library on an OpenCL device.
 * InitializeSelectedDevice lists every device the library reports and lets an ISelectOpenClDevice
 * filter and order them. It then hands the list to TryInitializeUsingDevices, which tries each
 * device in turn through TryInitializeUsingDevice. That method turns any exception from
 * InitializeUsingDevice into false, so the first device that initializes without throwing is
 * chosen. Device details and failures are written to the SCANSTORE trace source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Alrinor.Scanning.Data;

namespace Alrinor.Scanning.Measurement
{
    public static class AcFiltersHelper
    {
        /// <summary>
        /// Used by the device listing and the failure warnings below; listeners attach to it
        /// through its source name SCANSTORE.
        /// </summary>
        private static readonly TraceSource TraceSource = new TraceSource("SCANSTORE");

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Version GetVersion()
        {
            var version = AcFilters.GetVersion();
            // Each component of the library's version is cast to int to build a System.Version,
            // whose constructor throws ArgumentOutOfRangeException if any component is negative.
            return new Version((int) version.Major, (int) version.Minor, (int) version.Build, (int) version.Revision);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetApiLevel()
        {
            var version = AcFilters.GetVersion();
            return (int) version.ApiLevel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool CheckApiLevel()
        {
            // True only when the level the loaded library reports equals the static
            // AcFilters.ApiLevel value.
            var version = AcFilters.GetVersion();
            return version.ApiLevel == AcFilters.ApiLevel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static AcFilters.Parameters GetCefaAcFilterParameter()
        {
            // The tuple from FilterConfiguration supplies the switches: Item1 for saturated
            // filtering, Item2 for mixed-pixel filtering, Item3 for smoothing and Item4 for the
            // slider setting. The scan geometry values below are fixed.
            var filterConfiguration = new FilterConfiguration().GetTuple();
            var filterParams = new FilterParameters
            {
                NumberOfLines = 361u,
                ScannedLines = 361u, // no difference between line count and line gap
                LineSize = 136u,
                AngleSpacing = 0.017453292519943295,
                FilterSaturated = filterConfiguration.Item1,
                FilterMixedPixels = filterConfiguration.Item2,
                SliderConfig = filterConfiguration.Item4,
                DoSmoothing = filterConfiguration.Item3,
                ScannerType = ScannerType.ScanStationP40,
                MaximumRange = 500
            };
            // ConvertToAcFilters turns the managed FilterParameters into the AcFilters.Parameters
            // form that the two-argument InitializeUsingDevice takes.
            var acFilterParams = filterParams.ConvertToAcFilters();
            return acFilterParams;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitializeUsingDevice(this AcFiltersApi acFilter, uint device)
        {
            
            // Callbacks are registered before the device is initialized, and the parameter object
            // is captured so the first input callback can read its LineSize.
            var parameter = GetCefaAcFilterParameter();
            // The first input callback returns 1 for indices below LineSize and 0 from there on;
            // with LineSize 136, index 135 gives 1 and index 136 gives 0.
            acFilter.RegisterInputCallbacks(index => (byte)(index >= parameter.LineSize ? 0 : 1), (_, line) =>
            {
                throw new NotImplementedException("Input callback not implemented");
            });
            acFilter.RegisterOutputCallbacks((_, line) =>
            {
                throw new NotImplementedException("Output callback not implemented");
            });

            // Passes the device index and the built parameters to the two-argument overload; any
            // exception from it reaches the caller.
            acFilter.InitializeUsingDevice(device, parameter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryInitializeUsingDevice(this AcFiltersApi acFilter, uint device)
        {
            // Any exception raised during setup, whether from registering the callbacks or from
            // the native initialization, is traced as a warning with its message and reported as
            // false instead of being thrown.
            try
            {
                acFilter.InitializeUsingDevice(device);
                return true;
            }
            catch (Exception e)
            {
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "AcFilters Initialization of device {0} failed: {1}", device, e.Message);
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool InitializeSelectedDevice(this AcFiltersApi acFilter, out OpenClDevice selectedDevice, ISelectOpenClDevice selectOpenClDevice = null)
        {
            // Device indices run from 0 to DeviceCount()-1. With a count of zero the list stays
            // empty, and the method returns false with selectedDevice null.
            var deviceCount = acFilter.DeviceCount();
            var availableDevices = new List<OpenClDevice>();

            for (uint idx = 0; idx < deviceCount; idx++)
            {
                var device = new OpenClDevice
                {
                    Index = idx,
                    Name = acFilter.DeviceName(idx),
                    Platform = acFilter.DevicePlatformName(idx),
                    Type = acFilter.AcceleratorDeviceType(idx),
                };
                // The OpenCL version is read only for the trace message; it is not stored on the
                // OpenClDevice.
                var version = acFilter.DeviceOpenClVersion(idx);
                TraceSource.TraceInformation("Device {0}: {1} => platform: {2}, type: {3}, openCl Version: {4}",
                    device.Index, device.Name, device.Platform, device.Type, version);
                availableDevices.Add(device);
            }

            // If the caller supplies no selector, SelectOpenClDeviceDefault decides which devices
            // are tried and in what order.
            selectOpenClDevice = selectOpenClDevice ?? new SelectOpenClDeviceDefault();
            // ToList builds the selector's result once, so it is enumerated a single time during
            // the attempts.
            availableDevices = selectOpenClDevice.GetSelectedDeviceList(availableDevices).ToList();

            return TryInitializeUsingDevices(acFilter, availableDevices, out selectedDevice);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryInitializeUsingDevices(this AcFiltersApi acFilter, IEnumerable<OpenClDevice> deviceIds,
            out OpenClDevice selectedDevice)
        {
            // Stays null unless some device initializes, so callers must check the return value
            // before they use it.
            selectedDevice = null;

            // Devices are tried in list order and the loop stops at the first success, so later
            // devices are never initialized.
            foreach (var device in deviceIds)
            {
                TraceSource.TraceInformation("AcFilters: Trying initialization on device {0}: {1}", device.Index, device.Name);
                if (acFilter.TryInitializeUsingDevice(device.Index))
                {
                    selectedDevice = device;
                    return true;
                }
                
                // After a failed attempt, the library's own ErrorMessage is written to the console
                // and also traced as a warning. This comes on top of the exception message that
                // TryInitializeUsingDevice has already traced.
                Console.WriteLine("AcFilters Initialization of device {0} failed: {1}", device.Index,
                    acFilter.ErrorMessage());
                TraceSource.TraceEvent(TraceEventType.Warning, 0, "AcFilters Initialization of device {0} failed: {1}", device.Index, acFilter.ErrorMessage());
            }

            return false;
        }
    }
}
