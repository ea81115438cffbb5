/*
 * Checks the scanning library's unit types, geometry, texture buffers, memory diagnostics, drive
 * formatting, network discovery, UDP tracing and progress helpers through xUnit facts. Each fact
 * builds its own objects and asserts on concrete numbers, so a failing assertion points to one
 * conversion or rule. Facts that touch process-wide state restore it afterwards. The memory fact
 * removes its trace listener in a finally block. The drive formatter facts run under
 * WithStubsOnPath, which prepends a stub folder to PATH under a lock and puts the old value back.
 * The discovery and tracer facts talk over loopback sockets and bound their waits with timeouts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Alrinor.Scanning.Control;
using Alrinor.Scanning.Measurement;
using Alrinor.Scanning.Remote;
using Alrinor.Scanning.Stubs;
using Xunit;

namespace Alrinor.Scanning.Tests
{
    public class RootTests
    {

        /// <summary>
        /// Converts degrees to radians so expected values can be written in degrees, e.g. Deg(180)
        /// is Math.PI.
        /// </summary>
        static double Deg(double degree) { return degree * Math.PI / 180.0; }

        [Fact]
        public void Units_ConvertWrapAndCompare()
        {
            Assert.Equal(90.0, Angle.FromDegree(90).Degree, 9);
            // 270° folds into the signed range as −90°.
            Assert.Equal(-90.0, Angle.FromDegree(270).SignedCircle.Degree, 9);
            // −720° + −10° is −730°; Modulo keeps the sign and leaves −10°, while WrapCount
            // reports the two whole negative turns it removed.
            Assert.Equal(Angle.FromDegree(-10), (Angle.FromDegree(-720) + Angle.FromDegree(-10)).Modulo);
            Assert.Equal(-2, (Angle.FromDegree(-720) + Angle.FromDegree(-10)).WrapCount);
            // 1° 30′ 36″ is 1 + 30/60 + 36/3600 = 1.51°, and a negative degree part is refused.
            Assert.Equal(1.51, Angle.FromDegreeMinSec(1, 30, 36).Degree, 6);
            Assert.Throws<ArgumentException>(() => Angle.FromDegreeMinSec(-1, 0, 0));

            // Going the positive way from 350° to 10° crosses zero, so the difference is 20°
            // rather than −340°.
            Assert.Equal(Deg(20), AngleHelper.RadianDiffInPosRotDir(Deg(350), Deg(10)), 6);
            // −3600 arcseconds is −1°, with the sign kept.
            Assert.Equal(-AngleHelper.Deg2Rad(1), AngleHelper.ArcSec2Rad(-3600), 9);
            Assert.Equal(Deg(350), AngleHelper.ConvertToUnsignedRadian(Deg(-10)), 6);

            Assert.Equal(1.0, Distance.FromInches(12).Feet, 9);
            Assert.True(Distance.FromMeters(0.25) * 2 == Distance.FromMilliMeters(500));
            Assert.True(Temperature.FromCelsius(21.5) < Temperature.FromCelsius(22));
            Assert.Equal(8.2, Temperature.FromCelsius(8.2).Celsius, 9);

            // 181 samples over 180° give 180 intervals, hence a 1° step; a 2° resolution then
            // compares as smaller, that is coarser, than this one.
            var fine = new AngularResolution(Angle.FromDegree(180), 181);
            var coarse = new AngularResolution(Angle.FromDegree(2));
            Assert.Equal(1.0, fine.AngleStep.Degree, 6);
            Assert.True(coarse < fine);
            // The assertion expects reprojecting to 20 m to give twice the distance step that fine
            // reports.
            Assert.Equal(2 * fine.DistanceStep.Meters, fine.ReprojectDistance(Distance.FromMeters(20)).DistanceStep.Meters, 6);

            // The span 345°..365° runs across zero, so 5° lies in it on the circle but not on the
            // plain number line; a negative span throws.
            var across0 = AngleSpan.FromCenterAndSpan(Angle.FromDegree(355), Angle.FromDegree(20));
            Assert.True(AngleSpan.HasCircleOverlap(across0, Angle.FromDegree(5)));
            Assert.False(AngleSpan.HasLinearOverlap(across0, Angle.FromDegree(5)));
            Assert.Throws<ArgumentException>(() => AngleSpan.FromCenterAndSpan(Angle.Zero, -Angle.Pi));

            // 2 Hz is 2·60 = 120 rpm, and dividing two velocities gives a plain ratio, 2/0.5 = 4.
            var velocity = AngularVelocity.FromHz(2);
            Assert.Equal(120.0, velocity.Rpm, 6);
            Assert.Equal(4.0, velocity / AngularVelocity.FromHz(0.5), 6);
        }

        [Fact]
        public void Units_FormatWithSiPrefix()
        {
            // The value is scaled to an SI prefix with the sign kept in front, and zero takes no
            // prefix.
            Assert.Equal("1.5km", Distance.FromMeters(1500).ToString());
            Assert.Equal("-4.2mm", Distance.FromMilliMeters(-4.2).ToString());
            Assert.Equal("0m", Distance.Zero.ToString());
        }

        [Fact]
        public void Units_DataContractRoundTrip()
        {
            // Each unit must come back equal from a data contract round trip; the velocity is also
            // checked through the derived Hz value, and the resolution through its distance step.
            Assert.Equal(Angle.FromDegree(12.5), Serialization.RoundTrip(Angle.FromDegree(12.5)));
            Assert.Equal(Distance.FromMeters(3.25), Serialization.RoundTrip(Distance.FromMeters(3.25)));
            var resolution = Serialization.RoundTrip(new AngularResolution(Distance.FromMilliMeters(6), Distance.FromMeters(10)));
            Assert.Equal(Distance.FromMilliMeters(6), resolution.DistanceStep);
            var velocity = Serialization.RoundTrip(AngularVelocity.FromHz(2));
            Assert.Equal(AngularVelocity.FromHz(2), velocity);
            Assert.Equal(2.0, velocity.Hz, 6);
        }

        [Fact]
        public void Geometry_VectorsAndWindows()
        {
            var v = Vector.FromXYZ(3, 4, 12);
            // Horizontal distance ignores Z: √(3² + 4²) = 5.
            Assert.Equal(5.0, v.HorizontalDistance, 9);
            // Azimuth π/2 at zero elevation points along +X, so this is (2, 0, 0) and the sum is
            // (5, 4, 12).
            var polar = Vector.FromAzElDist(Math.PI / 2, 0, 2);
            var sum = polar + v;
            Assert.Equal(new[] { 5.0, 4.0, 12.0 }, new[] { sum.X, sum.Y, sum.Z });
            // The math vector is indexed from 1, so the components sit at 1..3.
            var math = v.ToMathVector();
            Assert.Equal(new[] { 3.0, 4.0, 12.0 }, new[] { math[1], math[2], math[3] });

            var sensor = SensorVector.FromXYZ(0, 2, 0);
            // Azimuth 0 points along +Y, so (0, 2, 0) equals the polar form with azimuth 0,
            // elevation 0 and distance 2.
            Assert.Equal(0.0, sensor.Direction.Az, 9);
            Assert.Equal(2.0, sensor.Distance, 9);
            Assert.True(SensorVector.FromAzElDist(0, 0, 2) == sensor);

            // Left 350° and right 10° wrap across zero; the window keeps unwrapped azimuths, so
            // its center is 360° and DeltaAz, the full width from 350° to 370°, is 20°.
            var window = HxWindow.FromLTRB(Deg(350), Deg(20), Deg(10), Deg(-20));
            Assert.Equal(Deg(360), window.Center.Az, 9);
            Assert.Equal(Deg(20), window.DeltaAz, 9);
            // A direction outside the window is clamped to its edges: 400° becomes the right edge
            // 370°, and 30° elevation becomes the top edge 20°.
            var clamped = window.Intersect(new Direction(Deg(400), Deg(30)));
            Assert.Equal(Deg(370), clamped.Az, 9);
            Assert.Equal(Deg(20), clamped.El, 9);
            // The overlap of 350..370 with 355..365 is 10° wide; in elevation it runs from the
            // lower top, 10°, to the higher bottom, −20°, so it is 30° high.
            var part = window.Intersect(HxWindow.FromLTRB(Deg(355), Deg(10), Deg(365), Deg(-30)));
            Assert.Equal(Deg(10), part.DeltaAz, 9);
            Assert.Equal(Deg(30), part.DeltaEl, 9);
            // Windows with no overlap intersect to zero width.
            Assert.Equal(0, window.Intersect(HxWindow.FromLTRB(Deg(30), Deg(10), Deg(40), Deg(-10))).DeltaAz);
        }

        [Fact]
        public void Geometry_TiltRotatesToAzimuth()
        {
            // Rotating the tilt to another azimuth moves its components between length and cross
            // but keeps the norm, and Equals still treats the rotated tilt as equal to the
            // original.
            var tilt = new Tilt(Tilt.Statuses.Ok, 0, 1e-4, 0, 0.5);
            var rotated = tilt.RotateToAz(Angle.FromRadian(0.5 + Math.PI / 2));
            Assert.Equal(0.5 + Math.PI / 2, rotated.Azimuth, 6);
            Assert.Equal(0.0, rotated.Length, 8);
            Assert.Equal(1e-4, rotated.Cross, 8);
            Assert.Equal(tilt.Norm, rotated.Norm, 12);
            Assert.True(tilt.Equals(rotated));
            Assert.False(tilt.Equals(Tilt.OutOfRange));
        }

        [Fact]
        public void Texture_PixelsWithPadding()
        {
            // 3×2 pixels of 6 bytes each make 36 bytes of image data, framed by 4 leading and 2
            // trailing padding bytes, 42 in all.
            var rgb16 = new Texture(Texture.Format.R16G16B16, 3, 2, 4, 2);
            Assert.Equal(4 + 36 + 2, rgb16.PixelStorage.Length);
            Assert.Equal(36, rgb16.ImageDataSizeWithoutPaddings);
            rgb16.SetPixel(1, 1, 1000, 2000, 65535);
            // Pixel (1,1) starts after the leading padding at 4 + (1·3 + 1)·6 = 28, with the low
            // byte of each 16-bit channel first.
            Assert.Equal(1000 & 0xff, rgb16.PixelStorage[4 + (3 + 1) * 6]);
            int r, g, b;
            rgb16.GetPixel(1, 1, out r, out g, out b);
            Assert.Equal(new[] { 1000, 2000, 65535 }, new[] { r, g, b });

            var bgr = new Texture(Texture.Format.B8G8R8, 2, 1);
            // B8G8R8 stores blue, green and red in that order, and 300 keeps only its low byte,
            // 300 − 256 = 44.
            bgr.SetPixel(1, 0, 300, 2, 3);
            Assert.Equal(new byte[] { 0, 0, 0, 3, 2, 44 }, bgr.PixelStorage);

            var y16 = new Texture(Texture.Format.Y16, 1, 1);
            // Y16 keeps the low 16 bits, 70000 − 65536 = 4464, and GetPixel returns that gray
            // value on all three channels.
            y16.SetPixel(0, 0, 70000, 0, 0);
            y16.GetPixel(0, 0, out r, out g, out b);
            Assert.Equal(new[] { 4464, 4464, 4464 }, new[] { r, g, b });
        }

        /// <summary>
        /// Trace listener that gathers each written line and trace event text into Lines. Write
        /// without a newline is dropped, and the lock guards the list against events arriving from
        /// other threads.
        /// </summary>
        class Collector : TraceListener
        {
            public readonly List<string> Lines = new List<string>();
            public override void Write(string message) { }
            public override void WriteLine(string message) { lock (Lines) Lines.Add(message); }
            public override void TraceEvent(TraceEventCache cache, string source, TraceEventType type, int id, string format, params object[] args)
            {
                // With no arguments the format string is stored as given, since string.Format
                // would treat braces in it as placeholders.
                lock (Lines) Lines.Add(args == null ? format : string.Format(format, args));
            }
            public override void TraceEvent(TraceEventCache cache, string source, TraceEventType type, int id, string message)
            {
                lock (Lines) Lines.Add(message);
            }
        }

        [Fact]
        public void MemoryDiagnostics_RunUnderMono()
        {
            ulong free;
            bool known = DebugHelper.TryGetVirtMemoryInKb(out free);
            // The free memory must be positive exactly when TryGetVirtMemoryInKb reports it as
            // known.
            Assert.Equal(known, free > 0);
            Assert.NotNull(DebugHelper.GetMemUsageInfo()); // the process part may drop out, as documented
            // After a first call, a second RepeatAction right away returns false.
            DebugHelper.RepeatAction();
            Assert.False(DebugHelper.RepeatAction());

            var collector = new Collector();
            // The listener is attached to the shared tracer at the most verbose level and taken
            // off in finally, so no other test feeds it.
            MemoryHelper._tracer.Switch.Level = SourceLevels.All;
            MemoryHelper._tracer.Listeners.Add(collector);
            try
            {
                MemoryHelper.CheckMemory(fix: true);
                DebugHelper.PrintMemInfo(force: true);
                DebugHelper.GcAll();
            }
            finally
            {
                MemoryHelper._tracer.Listeners.Remove(collector);
            }
            Assert.Contains(collector.Lines, l => l.StartsWith("CheckMemory: process "));
        }

        [Fact]
        public void MemoryHistory_DrawsCurveAndMarkers()
        {
            // The log lines carry times from 10:00:00 to 10:10:00, and the block marker lines have
            // no time of their own.
            var log = Path.GetTempFileName();
            File.WriteAllLines(log, new[]
            {
                "10:00:00.000 SYSTEM Creating System",
                "10:01:40.000 SYSTEM FreeVirtualMemory - 100 MB; GetTotalMemory - 5 MB",
                "10:03:20.000 SYSTEM FreeVirtualMemory - 150.0 MB; GetTotalMemory - 5 MB",
                "START BLOCK",
                "10:05:00.000 SCAN started",
                "10:06:40.000 SYSTEM FreeVirtualMemory - 50 MB; GetTotalMemory - 5 MB",
                "END BLOCK",
                "10:10:00.000 SYSTEM Creating System",
            });
            MemoryHistory history;
            // The using block closes the stream before the temporary file is deleted.
            using (var stream = new FileStream(log, FileMode.Open))
            {
                // Boot 2 of 2 is the span between the two system creations: 600 s on 600 pixels,
                // and 200 MB on 200 pixels.
                history = new MemoryHistoryGenerator().CreateMemoryHistoryBitmap(new MemoryHistoryRequest(2, 600, 200, 1, 0, 200), stream);
            }
            File.Delete(log);

            Assert.Equal(2, history.BootCount);
            Assert.False(history.IsCurrent);
            Assert.Equal(new TimeSpan(10, 10, 0), history.ToTime.Value.TimeOfDay);
            var image = new BitmapImage(history.Data);
            // Reads a pixel of the produced bitmap as {r, g, b}.
            Func<int, int, int[]> pixel = (x, y) =>
            {
                byte r, g, b;
                image.GetPixel(x, y, out r, out g, out b);
                return new int[] { r, g, b };
            };
            // X is seconds after 10:00:00 and Y is 200 minus megabytes. At 150 s, halfway between
            // 100 MB at 100 s and 150 MB at 200 s, the curve stands at 125 MB, so y = 75.
            Assert.Equal(new[] { 0, 255, 0 }, pixel(150, 75));     // curve from 100 MB to 150 MB
            Assert.Equal(new[] { 255, 255, 0 }, pixel(300, 50));   // START BLOCK: yellow circle
            Assert.Equal(new[] { 255, 0, 0 }, pixel(390, 140));    // END BLOCK: red cross
            Assert.Equal(new[] { 0, 255, 0 }, pixel(500, 150));    // last value held to the end
            Assert.Equal(new[] { 176, 224, 230 }, pixel(0, 1));    // system creation
            Assert.Equal(new[] { 255, 0, 0 }, pixel(10, 160));     // 40 MB limit
        }

        /// <summary>
        /// Serializes every change of the process-wide PATH made by WithStubsOnPath.
        /// </summary>
        static readonly object PathLock = new object();

        /// <summary>
        /// Walks up from the test base directory to the first folder whose stubs subfolder holds
        /// format.com. It prepends that stubs folder to PATH for the action and restores the old
        /// PATH even when the action throws. If no ancestor has the file, dir ends up null and
        /// Path.Combine throws.
        /// </summary>
        static void WithStubsOnPath(Action action)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "format.com")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            lock (PathLock)
            {
                var path = Environment.GetEnvironmentVariable("PATH");
                Environment.SetEnvironmentVariable("PATH", Path.Combine(dir, "stubs") + Path.PathSeparator + path);
                try { action(); }
                finally { Environment.SetEnvironmentVariable("PATH", path); }
            }
        }

        [Fact]
        public void DriveFormatter_RunReportsProgress()
        {
            // The stub run reports progress in five steps of 20, and Drive shows the letter
            // followed by a colon.
            var formatter = DriveFormatter.Create('x', "Data", "NTFS", quickFormat: true);
            var progress = new List<long>();
            formatter.ProgressChanged += (s, e) => progress.Add(e.TaskProgress);
            WithStubsOnPath(formatter.Run);
            Assert.Equal(new long[] { 20, 40, 60, 80, 100 }, progress);
            Assert.Equal("x:", formatter.Drive);

            // A digit is not taken as a drive letter, and "NTFS" is accepted while "ntfs" is
            // refused.
            Assert.Throws<ArgumentException>(() => DriveFormatter.Create('1'));
            Assert.Throws<ArgumentException>(() => DriveFormatter.Create('x', fileSystem: "ntfs"));
        }

        [Fact]
        public void DriveFormatter_StartRaisesExited()
        {
            // Start runs in the background. Exited only sets the wait handle when it comes after a
            // progress report of 100, and the wait gives up after 10 s.
            var formatter = DriveFormatter.Create('y', "Data", "EXFAT");
            var exited = new ManualResetEventSlim();
            bool completed = false;
            formatter.ProgressChanged += (s, e) => completed |= e.TaskProgress == 100;
            formatter.Exited += (s, e) => { if (completed) exited.Set(); };
            WithStubsOnPath(formatter.Start);
            Assert.True(exited.Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void DriveFormatterSim_ReportsEveryStepThenExits()
        {
            var sim = new DriveFormatterSim('e');
            var progress = new List<long>();
            bool exited = false;
            sim.ProgressChanged += (s, e) => progress.Add(e.TaskProgress);
            // Exited counts as correct only if it comes after all 100 reports, 0 through 99.
            sim.Exited += (s, e) => exited = progress.Count == 100;
            sim.Run();
            Assert.Equal(Enumerable.Range(0, 100).Select(i => (long)i), progress);
            Assert.True(exited);
        }

        /// <summary>
        /// Builds the SystemInfo a responder announces; the serial number is the only field that
        /// differs between the scanners here.
        /// </summary>
        static SystemInfo Scanner(string serial)
        {
            return new SystemInfo { InstrumentType = "P50", SerialNr = serial, FirmwareNr = "2.03.15" };
        }

        [Fact]
        public void Discovery_FindsEachScannerOnce()
        {
            // A send that fails on an adapter ends the search there, not the discovery.
            UDPDiscovery.DiscoveryAddress = IPAddress.IPv6Loopback;
            Assert.Empty(UDPDiscovery.GetDevices(TimeSpan.Zero));

            UDPDiscovery.DiscoveryAddress = IPAddress.Loopback;
            Dictionary<SystemInfo, IPEndPoint> devices;
            // Two responders with different serials yield two entries, each with the responder's
            // port as its endpoint.
            using (new ScannerResponder(Scanner("1001"), Scanner("1002")))
                devices = UDPDiscovery.GetDevices(TimeSpan.FromMilliseconds(300));
            Assert.Equal(new[] { "1001", "1002" }, devices.Keys.Select(k => k.SerialNr).OrderBy(s => s));
            Assert.All(devices.Values, ep => Assert.Equal(ScannerResponder.Port, ep.Port));

            // Two answers with equal SystemInfo values collapse into one dictionary key.
            using (new ScannerResponder(Scanner("1001"), Scanner("1001")))
                devices = UDPDiscovery.GetDevices(TimeSpan.FromMilliseconds(300));
            Assert.Single(devices);
        }

        [Fact]
        public void UdpTracer_SendsDocumentedDatagrams()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 15050)))
            {
                // A 5 s receive timeout makes a missing datagram fail the test instead of blocking
                // it.
                receiver.Client.ReceiveTimeout = 5000;
                var source = new TraceSource("ROOTTEST", SourceLevels.All);
                source.Listeners.Clear();
                source.Listeners.Add(new UdpTracer());
                source.TraceEvent(TraceEventType.Error, 300, "disk {0} full", "D");
                var from = new IPEndPoint(IPAddress.Any, 0);
                // A datagram's fields are split on NUL: time of day, event id plus managed thread
                // id (300 plus the thread id here), source name, a one-letter level, and the
                // formatted message.
                var fields = Encoding.UTF8.GetString(receiver.Receive(ref from)).Split('\0');
                Assert.Matches(@"^\d\d:\d\d:\d\d\.\d{3}$", fields[0]);
                Assert.Equal((300 + Thread.CurrentThread.ManagedThreadId).ToString(), fields[1]);
                Assert.Equal(new[] { "ROOTTEST", "E", "disk D full" }, fields.Skip(2));

                // The constructor reports an unparsable extra endpoint in a datagram of its own,
                // whose second field holds only the thread id.
                new UdpTracer("no address");
                fields = Encoding.UTF8.GetString(receiver.Receive(ref from)).Split('\0');
                Assert.Equal(Thread.CurrentThread.ManagedThreadId.ToString(), fields[1]);
                Assert.Equal("Failed to parse additional endpoint no address", fields[4]);
            }
        }

        [Fact]
        public void ProgressAndEnvironmentHelpers()
        {
            var progress = new Progress();
            // Progress at 4 of 10 with the can-cancel and can-resume flags must survive a data
            // contract round trip, with suspend left false.
            progress.ResetProgress(10, TimeSpan.FromSeconds(5));
            progress.SetTaskProgress(4);
            progress.SetControlFlags(Progress.ControlFlags.CanCancel | Progress.ControlFlags.CanResume);
            progress.SetInfo("scanning");
            var copy = Serialization.RoundTrip(progress);
            Assert.Equal(new object[] { 4L, 10L, true, false, true, "scanning" },
                new object[] { copy.TaskProgress, copy.TaskEnd, copy.CanCancel, copy.CanSuspend, copy.CanResume, copy.Info });

            // Handle 7 goes into the event data beside task progress 3 and group progress 13 of
            // 20; the task end of 10 is not among the checked fields.
            var data = (ProgressChangedData)new ProgressEventArgs(3, 10, 13, 20, null).CreateEventData(7);
            Assert.Equal(new long[] { 7, 3, 13, 20 }, new[] { data.SubscriptionHandle, data.TaskProgress, data.GroupProgress, data.GroupEnd.Value });

            Assert.Equal("2.03.15", new Version(2, 3, 15, 9).ToFirmwareNrString());
            // Set ORs flags in and Unset removes them, but setting Valid resets the status to
            // Valid alone.
            var status = ValidationStatus.Valid.Set(ValidationStatus.NumAzTooBig | ValidationStatus.NumElTooBig);
            Assert.Equal(ValidationStatus.NumAzTooBig | ValidationStatus.NumElTooBig, status);
            Assert.Equal(ValidationStatus.NumElTooBig, status.Unset(ValidationStatus.NumAzTooBig));
            Assert.Equal(ValidationStatus.Valid, status.Set(ValidationStatus.Valid));
        }
    }
}
