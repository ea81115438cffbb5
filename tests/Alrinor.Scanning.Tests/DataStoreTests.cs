/*
 * Exercises the data layer piece by piece: the WCF factories' addresses and bindings, activity
 * groups and scan results after Serialization.RoundTrip, the overlap split of a scan grid,
 * intensity maps, the mapping of filter settings onto AcFilters parameters, preview requests, a
 * project's naming rules, and the equality and formatting of small value types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Alrinor.Scanning.Data;
using Alrinor.Scanning.Measurement;
using Xunit;

namespace Alrinor.Scanning.Tests
{
    public class DataStoreTests
    {

        // WCF transports cannot carry a call under Mono: channels are created, never called.
        // Mono's net.tcp channel connects when it is created, so a listener stands for the store.
        [Fact]
        public void StoreContractsGiveChannelsAndTheFactoriesAddresses()
        {
            // Port 0 lets the OS choose a free port, and the port it chose is read back and used
            // for every net.tcp channel in this test.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            var store = ScanStoreFactory.CreateTcp("127.0.0.1", port);
            Assert.Equal("net.tcp://127.0.0.1:" + port + "/ScanStore", ((IClientChannel)store).RemoteAddress.Uri.ToString());
            ((IClientChannel)store).Abort();

            var cb = ControlScanStoreFactory.GetNetTcpBinding();
            // Without a port, the ControlScanStore address uses 10000; the overload below puts the
            // listener's port in its place.
            Assert.Equal("net.tcp://h:10000/ControlScanStore", ControlScanStoreFactory.GetServiceUrl("h", cb));
            new ChannelFactory<IControlScanStore>(cb, ControlScanStoreFactory.GetServiceUrl("127.0.0.1", port, cb)).CreateChannel();
            // ControlScanStore offers no address for an http binding.
            Assert.Throws<NotImplementedException>(() => ControlScanStoreFactory.GetServiceUrl("h", ScanStoreFactory.GetHttpBinding()));

            var sb = StorageServiceFactory.GetNetTcpBinding();
            // StorageService defaults to port 10100 on net.tcp, and UriBuilder swaps in the
            // listener's port so the channel has something to connect to.
            var url = new UriBuilder(StorageServiceFactory.GetServiceUrl("127.0.0.1", sb));
            Assert.Equal("net.tcp://127.0.0.1:10100/StorageService", url.Uri.ToString());
            url.Port = port;
            new ChannelFactory<IStorageService>(sb, url.Uri.ToString()).CreateChannel();
            // The listener is stopped only after the last net.tcp channel has been created.
            listener.Stop();

            // Named-pipe addresses carry no port, and the http defaults are 14845 for ScanStore
            // and 14945 for StorageService.
            Assert.Equal("net.pipe://localhost/ScanStore", ScanStoreFactory.GetServiceUrl("localhost", ScanStoreFactory.GetNamedPipeBinding()));
            Assert.Equal("http://h:14845/ScanStore", ScanStoreFactory.GetServiceUrl("h", ScanStoreFactory.GetHttpBinding()));
            Assert.Equal("net.pipe://localhost/StorageService", StorageServiceFactory.GetServiceUrl("localhost", StorageServiceFactory.GetNamedPipeBinding()));
            Assert.Equal("http://h:14945/StorageService", StorageServiceFactory.GetServiceUrl("h", StorageServiceFactory.GetHttpBinding()));
            // A null host gives a null address, not an exception.
            Assert.Null(ScanStoreFactory.GetServiceUrl(null, ScanStoreFactory.GetNetTcpBinding()));
            // The contract description is built from the binding alone, with no address;
            // IScanStore has eight Update overloads, and each must carry its own operation name
            // for the count of distinct names to reach 8.
            var update = new ChannelFactory<IScanStore>(ScanStoreFactory.GetNetTcpBinding()).Endpoint.Contract.Operations.Where(o => o.SyncMethod.Name == "Update");
            Assert.Equal(8, update.Select(o => o.Name).Distinct().Count());
        }

        /// <summary>
        /// Records a tag for range, image, target, white-balance, external-camera and warm-up
        /// activities; every other Visit records nothing.
        /// </summary>
        class Recorder : IActivityVisitor
        {
            public readonly List<string> Seen = new List<string>();
            public void Visit(RangeScan a) { Seen.Add("range"); }
            public void Visit(ImageScan a) { Seen.Add("image"); }
            public void Visit(TargetScan a) { Seen.Add("target"); }
            public void Visit(AdjustWhiteBalance a) { Seen.Add("white"); }
            public void Visit(ImageScanExtCam a) { Seen.Add("extcam"); }
            public void Visit(CaACalculation a) { }
            public void Visit(CaATiltCalibration a) { }
            public void Visit(CalculateSetup a) { }
            public void Visit(ExtCamFieldOrientCalculation a) { }
            public void Visit(MeasureDistance a) { }
            public void Visit(ExtCamFieldOrientReCalculation a) { }
            public void Visit(WarmUpActivity a) { Seen.Add("warmup"); }
        }

        [Fact]
        public void ActivityGroupRoundTripsAndDispatchesEachActivityToItsVisit()
        {
            var window = HxWindow.FromLTRB(0, 0.5, 1, -0.5);
            var range = new RangeScan(window, FieldOfViewType.Custom, ResolutionType.MedRes, RangeScanMode.Speed, 10, 0.01, 0.01, "r");
            var group = new ActivityGroup("g", range,
                new ImageScan(window, FieldOfViewType.Custom, 10, 20, true, true, TimeSpan.FromMilliseconds(5), ImageWhiteBalance.Sunny, Control.ImagingMode.Normal),
                new ImageScanExtCam(new[] { new Direction(0, 0.2), new Direction(1, -0.4) }, TimeSpan.Zero),
                new WarmUpActivity(), new AdjustWhiteBalance());

            var back = Serialization.RoundTrip(group);
            Assert.Equal(group, back);
            // After the round trip the first member is named "Custom", though "r" was passed to
            // the range scan.
            Assert.Equal("Custom", back.Members[0].Name);
            var r = (RangeScan)back.Members[0].Activity;
            Assert.Equal(range.NumAz, r.NumAz);
            // The external-camera window spans the elevations of its directions: 0.2 at the top
            // and −0.4 at the bottom.
            var ext = (ImageScanExtCam)back.Members[2].Activity;
            Assert.Equal(0.2, ext.Window.Top, 9);
            Assert.Equal(-0.4, ext.Window.Bottom, 9);

            var rec = new Recorder();
            foreach (var a in back.Activities) a.Accept(rec);
            // Activities are visited in member order.
            Assert.Equal(new[] { "range", "image", "extcam", "warmup", "white" }, rec.Seen);
            Assert.Throws<ArgumentException>(() => range.SetScanFace(Face.Undefined));
        }

        /// <summary>
        /// Builds a result whose sensor window is deltaAz wide and 1 rad tall, then passes it
        /// through RoundTrip so that the checks see a received copy.
        /// </summary>
        static RangeScanResult ScanResultOver(double deltaAz, int numAz, int backLines)
        {
            var result = new RangeScanResult(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), DateTime.Now)
            {
                Window = new SensorWindow(0, 0, deltaAz, 1), NumAz = numAz, NumOfBackScanLines = backLines
            };
            return Serialization.RoundTrip(result);
        }

        [Fact]
        public void ScanGridLineCountsAndOverlapSplitOfAReceivedResult()
        {
            // The two calls are inverses, and the numbers fit 10 × 0.1 / (101 − 1) = 0.01; the
            // negative width in the first call yields the same count as a positive one.
            Assert.Equal(101, RangeScan.GetLineCount(10, 0.01, -0.1));
            Assert.Equal(0.01, RangeScan.GetResolution(10, 0.1, 101), 12);

            // 360°: both halves are 181° wide, 1° of each overlaps.
            var full = ScanResultOver(2 * Math.PI, 1000, 500);
            var oneDeg = Math.PI / 180;
            Assert.Equal(Math.PI + oneDeg, full.DeltaAzFront, 4);
            // With 500 back lines: (500 − 6) × (0.01745 / 3.15905) + 6 ≈ 8.73 overlapping lines.
            Assert.Equal((500 - 6) * (oneDeg / (Math.PI + oneDeg)) + 6, full.NumOfOverlappingFrontLines, 2);
            Assert.Equal(Math.PI + oneDeg, full.DeltaAzBack, 4);
            Assert.Equal((500 - 6) * (oneDeg / (Math.PI + oneDeg)) + 6, full.NumOfOverlappingBackLines, 2);

            var half = ScanResultOver(Math.PI, 400, 10);
            // At a half turn only the fixed part of 6 lines remains.
            Assert.Equal(6, half.NumOfOverlappingBackLines, 6);

            // A window of 1 rad with no back lines is all front: nothing overlaps, and all 300
            // lines are non-overlapping.
            var part = ScanResultOver(1.0, 300, 0);
            Assert.Equal(1.0, part.DeltaAzFront, 9);
            Assert.Equal(0, part.DeltaAzBack);
            Assert.Equal(0, part.NumOfOverlappingFrontLines);
            Assert.Equal(300, part.NumOfNonOverlappingFrontLines);
        }

        [Fact]
        public void IntensityMapsAdjustAlsoWhenReceivedAndNamedMapsGoThroughAFile()
        {
            // The map bends at (0.2, 0.5) and (0.8, 0.9): 0.1 lies below the first knot and scales
            // by 0.5/0.2 to 0.25, 0.5 gives 0.5 + 0.3 × 0.4/0.6 ≈ 0.7, a negative value passes
            // through, and anything above 1 clamps to 1.
            var map = Serialization.RoundTrip(new UserIntensityMap(Guid.NewGuid(), 0.2f, 0.5f, 0.8f, 0.9f));
            Assert.Equal(0.25f, map.AdjustIntensity(0.1f), 5);
            Assert.Equal(0.5f + 0.3f * (0.4f / 0.6f), map.AdjustIntensity(0.5f), 5);
            Assert.Equal(-0.3f, map.AdjustIntensity(-0.3f));
            Assert.Equal(1f, map.AdjustIntensity(1.5f));
            Assert.Equal(0.025f, map.AdjustInverseIntensity(0.4f), 5);

            var file = Path.GetTempFileName();
            try
            {
                new NamedIntensityMap("dark", 0.1f, 0.2f, 0.3f, 0.4f, true).WriteToFile(file);
                var read = NamedIntensityMap.ReadFromFile(file);
                Assert.Equal("dark", read.Name);
                Assert.Equal(0.3f, read.X2);
                // The map read back has its first knot at (0.1, 0.2), so 0.1 maps to 0.2.
                Assert.Equal(0.2f, new UserIntensityMap(Guid.Empty, read).AdjustIntensity(0.1f), 5);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void FilterSettingsMapToAcFilterParametersRangeLimitsAndTuples()
        {
            var fp = new FilterParameters { NumberOfLines = 1000, ScannedLines = 640, LineSize = 500, SliderConfig = 0,
                FilterSaturated = true, FilterMixedPixels = true, ScannerType = ScannerType.ScanStationP40, MaximumRange = 270 };
            // LineCount comes from ScannedLines (640), not NumberOfLines; slider 0 gives threshold
            // 100, and a P40 maps to the P25 filter type.
            var ac = fp.ConvertToAcFilters();
            Assert.Equal(640u, ac.LineCount);
            Assert.Equal(100f, ac.MixedPixelDetection_ThresholdF);
            Assert.Equal(AcFilters.ScannerType.P25, ac.Type);
            Assert.Equal(new byte[] { 1, 1, 0 }, new[] { ac.RunAmbiguityFilter, ac.RunBumpFilter, ac.MixedPixelDetection_UseWfdFlags });
            Assert.Equal(270, ac.MaximumRange);
            // Slider 3 lowers the threshold to 64 and turns off the ambiguity and bump filters,
            // and an unknown scanner maps to P20; Clone keeps every setting.
            fp.SliderConfig = 3;
            fp.ScannerType = ScannerType.ScanStationUnknown;
            ac = ((FilterParameters)fp.Clone()).ConvertToAcFilters();
            Assert.Equal(64f, ac.MixedPixelDetection_ThresholdF);
            Assert.Equal(AcFilters.ScannerType.P20, ac.Type);
            Assert.Equal(new byte[] { 0, 0 }, new[] { ac.RunAmbiguityFilter, ac.RunBumpFilter });
            fp.SliderConfig = 2;
            Assert.Equal(1, fp.ConvertToAcFilters().MixedPixelDetection_UseWfdFlags);
            // Slider 2 turns on the WFD flags, and a default FilterParameters gives threshold 144.
            Assert.Equal(144f, new FilterParameters().ConvertToAcFilters().MixedPixelDetection_ThresholdF);

            Assert.Equal(Tuple.Create(true, true, true, 1), new FilterConfiguration().GetTuple());
            Assert.Equal(Tuple.Create(false, true, true, 0), new FilterConfiguration(true).GetTuple());

            // Limits of 0 and 1200 count as no limit, so neither end applies; the clone also drops
            // ApplyRangeFilter.
            var wide = new RangeFilter(0, 1200, true);
            Assert.True(wide.ApplyRangeFilter);
            Assert.False(wide.ApplyMinRange || wide.ApplyMaxRange);
            Assert.False(wide.CloneT().ApplyRangeFilter);
            var narrow = new RangeFilter(2, 50, true);
            Assert.True(narrow.ApplyMinRange && narrow.ApplyMaxRange);
            var scan = new RangeScan(HxWindow.FromLTRB(0, 1, 1, 0), FieldOfViewType.Custom, ResolutionType.Custom, RangeScanMode.Speed, 10, 0.1, 0.1);
            // A minimum of 0 leaves only the maximum limit active.
            scan.SetRangeLimiterFilter(true, 0, 80);
            Assert.True(scan.MinMaxFilter.ApplyMaxRange);
            Assert.False(scan.MinMaxFilter.ApplyMinRange);
        }

        [Fact]
        public void PreviewRequestsForRangeImagingAndTargetResults()
        {
            var range = new RangeScanResult(Guid.NewGuid(), Guid.Empty, Guid.NewGuid(), Guid.Empty, Guid.Empty, DateTime.Now);
            var p = new PreviewRequest(range, new Direction(0.5, -0.2), 640, 480);
            Assert.Equal(range.Id, p.ResultId);
            Assert.Equal(range.ProjectId, p.ProjectId);
            Assert.Equal(0.5, p.Center.Az);
            Assert.Equal(-0.2, p.Center.El);
            // A null center is kept as null.
            Assert.Null(new PreviewRequest(range, null, 640, 480).Center);

            IImagingResult image = new ImageScanResult(Guid.NewGuid(), Guid.Empty, Guid.NewGuid(), Guid.Empty, Guid.Empty, DateTime.Now);
            var i = new PreviewRequest(image, 3, 100, 100);
            Assert.Equal(image.Id, i.ResultId);
            Assert.Equal(3, i.DataIndex);

            var target = new TargetScanResult(Guid.NewGuid(), Guid.Empty, Guid.NewGuid(), Guid.Empty, Guid.Empty, DateTime.Now);
            Assert.Equal(1, new PreviewRequest(target, Face.II, 0.3).DataIndex);
            Assert.Equal(0, new PreviewRequest(target, Face.I, 0.3).DataIndex);
        }

        [Fact]
        public void ProjectAddsAndRemovesSetupsStationsAndTraversesWithUniqueNames()
        {
            var project = new Project();
            var changes = new List<string>();
            project.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            // Each setup added without a station gets a new station, numbered Station-n, and a
            // setup name SW-nnn.
            var s1 = project.AddStdSetup("sn", "P50", "1.0");
            var s2 = project.AddStdSetup("sn", "P50", "1.0");
            Assert.Equal(new[] { "Station-1", "Station-2" }, project.Stations.Select(st => st.StationPoint.Name));
            Assert.Equal(new[] { "SW-001", "SW-002" }, project.Setups.Select(s => s.Name));
            // Reusing an existing station still numbers the setup (SW-003) but adds no station,
            // and adding a setup that is already present throws.
            var s3 = project.AddStdSetup(s1.StationPoint, "sn", "P50", "1.0");
            Assert.Equal("SW-003", s3.Name);
            Assert.Equal(2, project.Stations.Count());
            Assert.Throws<ArgumentException>(() => project.AddSetup(s1));

            project.RemoveSetup(s1);
            // Removing SW-001 frees its name for reuse.
            Assert.Equal("SW-001", project.CreateUniqueScanWorldName(null));
            project.StationIdTemplate = "P-";
            Assert.Equal("P-1", project.GetNextStationName());

            var t = new Traverse(project.Id, project.CreateUniqueTraverseName("T"));
            project.AddTraverse(t);
            // Once the first traverse exists, the next name from "T" is "T2"; a traverse that
            // belongs to another project is rejected.
            Assert.Equal("T2", project.CreateUniqueTraverseName("T"));
            Assert.Throws<ArgumentException>(() => project.AddTraverse(new Traverse(Guid.NewGuid(), "X")));
            project.RemoveTraverse(t);
            Assert.Empty(project.Traverses);
            // Three adds and one removal of setups, then one add and one removal of traverses; the
            // rejected adds raise no event.
            Assert.Equal(new[] { "Setups", "Setups", "Setups", "Setups", "Traverses", "Traverses" }, changes);
        }

        [Fact]
        public void PictureOrientationGivesRotationMatrixAndQuaternion()
        {
            // A quarter turn about the third axis: the matrix swaps its first two axes with one
            // sign flipped, and the quaternion holds cos 45° and −sin 45° in its first and last
            // entries.
            var outer = new ExteriorOrientation(1, 2, 3, 0, 0, Math.PI / 2);
            var m = outer.RotationMatrix;
            Assert.Equal(1, m[0, 1], 9);
            Assert.Equal(-1, m[1, 0], 9);
            Assert.Equal(1, m[2, 2], 9);
            var q = outer.Quaternion;
            Assert.Equal(Math.Sqrt(0.5), q[0], 9);
            Assert.Equal(-Math.Sqrt(0.5), q[3], 9);
            // Gains compare with a tolerance between 0.00005 and 0.001.
            Assert.Equal(new CameraGains(1, 2, 3), new CameraGains(1.00005, 2, 3));
            Assert.NotEqual(new CameraGains(1, 2, 3), new CameraGains(1.001, 2, 3));
        }

        [Fact]
        public void ValueTypesCompareAndFormat()
        {
            var disk = new DiskInfo { Available = true, TotalBytes = 2147483648, BytesFree = 1 };
            // 2147483648 bytes / 2^30 = 2.0 GB; == compares every field, so a BytesFree of 1
            // against 0 is enough to make two values unequal.
            Assert.Equal(2.0, disk.TotalGBytes);
            Assert.True(disk == Serialization.RoundTrip(disk));
            Assert.False(disk == new DiskInfo { Available = true, TotalBytes = 2147483648 });

            // The default formatter rounds to three decimals (1.23456 gives 1.235),
            // DoubleFormatter(0) rounds to none, and null prints as nothing.
            Assert.Equal("1.235 x", string.Format(new DoubleFormatter(), "{0} x", 1.23456));
            Assert.Equal("2", string.Format(new DoubleFormatter(0), "{0}", 2.0));
            Assert.Equal(" x", string.Format(new DoubleFormatter(), "{0} x", (object)null));
        }
    }
}
