/*
 * Checks the OpenCL filter chain in four layers: the helper's API level and version, the API's
 * device selection and how its errors surface, how each device-selection policy ranks and filters
 * devices, and the iterator that sends lines through a filter handle and writes the filter's
 * results back into them.
 */
using System.Collections.Generic;
using System.Linq;
using Alrinor.Scanning.Data;
using Alrinor.Scanning.Measurement;
using Xunit;

namespace Alrinor.Scanning.Tests
{
    /// <summary>
    /// The OpenCL filter chain, run through the acfilters stand-in (one CPU device, API level 12,
    /// lines passed through unchanged).
    /// </summary>
    public class AcFilterTests
    {
        [Fact]
        public void HelperChecksApiLevelAndSelectsDeviceAndErrorsBecomeAcFiltersException()
        {
            Assert.Equal(12, AcFiltersHelper.GetApiLevel());
            Assert.True(AcFiltersHelper.CheckApiLevel());
            // The version prints as four dot-separated parts.
            Assert.Equal(4, AcFiltersHelper.GetVersion().ToString().Split('.').Length);

            using (var api = new AcFiltersApi())
            {
                OpenClDevice device;
                Assert.True(api.InitializeSelectedDevice(out device));
                Assert.Equal(AcFilters.DeviceType.CPU, device.Type);
                // A policy that keeps only NVIDIA or AMD GPUs finds nothing when the only device
                // is a CPU, so initialisation reports false and the out device is null.
                Assert.False(api.InitializeSelectedDevice(out device, new SelectOpenClDeviceNvidiaOrAmdGpu()));
                Assert.Null(device);

                // the stand-in has no device 1
                var e = Assert.Throws<AcFiltersException>(() => api.InitializeUsingDevice(1, default(AcFilters.Parameters)));
                Assert.Equal("Invalid device index", e.Message);
                // The Try variant gives false for the same bad index instead of throwing, and
                // index 0, the only device, succeeds.
                Assert.False(api.TryInitializeUsingDevice(1));
                Assert.True(api.TryInitializeUsingDevice(0));
            }
        }

        [Fact]
        public void PoliciesRankNvidiaOrAmdThenOtherGpuThenCpuAndKeepOnlyTheirKind()
        {
            // The "amd" platform at index 3 is ranked with NVIDIA, so the policies match the
            // vendor whatever its case, while the "AMD APP" CPU at index 0 counts only as a CPU.
            var devices = new[]
            {
                new OpenClDevice { Index = 0, Type = AcFilters.DeviceType.CPU, Platform = "AMD APP" },
                new OpenClDevice { Index = 1, Type = AcFilters.DeviceType.GPU, Platform = "Intel(R) OpenCL" },
                new OpenClDevice { Index = 2, Type = AcFilters.DeviceType.GPU, Platform = "NVIDIA CUDA" },
                new OpenClDevice { Index = 3, Type = AcFilters.DeviceType.GPU, Platform = "amd" },
            };
            // Default order 2, 3, 1, 0 means NVIDIA or AMD GPUs first, in index order, then any
            // other GPU, then the CPU; each narrower policy keeps only its own kind.
            var order = new Dictionary<ISelectOpenClDevice, uint[]>
            {
                { new SelectOpenClDeviceDefault(), new uint[] { 2, 3, 1, 0 } },
                { new SelectOpenClDeviceNvidiaOrAmdGpu(), new uint[] { 2, 3 } },
                { new SelectOpenClDeviceIntelGpu(), new uint[] { 1 } },
                { new SelectOpenClDeviceIntelCpu(), new uint[] { 0 } },
            };
            foreach (var policy in order)
                Assert.Equal(policy.Value, policy.Key.GetSelectedDeviceList(devices).Select(d => d.Index).ToArray());
        }

        [Fact]
        public void IteratorRunsLinesThroughTheFilterAndWritesItsResultsBack()
        {
            // LineSize 4 matches the four elevations each line is created with below.
            var parameters = new FilterParameters { NumberOfLines = 3, ScannedLines = 3, LineSize = 4, ScannerType = ScannerType.ScanStationP40 };
            var lines = Enumerable.Range(0, 3).Select(n =>
            {
                var line = (IP20DecompressedLine)DecompressedLineFactory.Create(BinaryType.P20Range, 4, 1);
                for (int i = 0; i < 4; i++)
                {
                    line.Range[i] = 10 * n + i;
                    line.Intensity[i] = 0.1f * i;
                    // flags from before: the filter found neither mixed pixels nor ambiguities
                    line.MixedPixelFilterResult[i] = line.Ambiguity[i] = true;
                }
                return line;
            }).ToList();

            ulong handle;
            // With no NVIDIA or AMD GPU present, Initialize fails; the default policy falls back
            // to the CPU and gives a handle.
            Assert.False(new AcFilterIterator(new SelectOpenClDeviceNvidiaOrAmdGpu(), 1).Initialize(out handle, parameters));
            var iterator = new AcFilterIterator(new SelectOpenClDeviceDefault(), 1);
            Assert.True(iterator.Initialize(out handle, parameters));
            var filtered = iterator.Run(lines, handle).Cast<IP20DecompressedLine>().ToList();

            Assert.Equal(3, filtered.Count);
            for (int n = 0; n < 3; n++)
            {
                Assert.Equal(new float[] { 10 * n, 10 * n + 1, 10 * n + 2, 10 * n + 3 }, filtered[n].Range);
                Assert.Equal(new[] { 0f, 0.1f, 0.2f, 0.3f }, filtered[n].Intensity);
                // The flags were all true going in and come back false, which shows that the
                // iterator writes the filter's flag output into the lines rather than keeping what
                // they held; range and intensity pass through unchanged.
                Assert.All(filtered[n].MixedPixelFilterResult.Concat(filtered[n].Ambiguity), Assert.False);
            }
        }
    }
}
