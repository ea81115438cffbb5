/*
 * Exercises the survey model: setup orientation by set azimuth, by known or check backsight and by
 * resection, and transforms between sensor and project frames. It also covers target scan centers
 * and heights, the target catalogue, distance statistics, two-face results, and traverse
 * bookkeeping and adjustment. Further facts cover versioned point coordinates, environmental range
 * correction and camera orientation data contracts. Small helpers build points in one project,
 * setups, single-face scans and sensor vectors aimed at known offsets, so the expected orientation
 * and coordinates are known in advance. Resection goes through the static
 * Setup.ResectionCalculator, which one fact sets to a local least-squares solver. Traverse
 * adjustment goes through a calculator subclass that hands in prepared stations and stores
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Alrinor.Scanning.Data;
using Xunit;
using static System.Math;
using Vector = Alrinor.Scanning.Vector;

namespace Alrinor.Scanning.Tests
{
    public class SurveyTests
    {
        /// <summary>
        /// One project id shared by every point and result, so they all belong to the same project.
        /// </summary>
        static readonly Guid Pid = Guid.NewGuid();

        /// <summary>
        /// Point with a single coordinate of the given type, imported unless stated otherwise.
        /// </summary>
        static Point Pt(string name, double e, double n, double h, CoordinateType t = CoordinateType.Imported)
        {
            return new Point(name, Pid, t, e, n, h);
        }

        /// <summary>
        /// Setup named S with instrument height hi and the orientation angles kappa, omega and phi.
        /// </summary>
        static Setup MakeSetup(Point station, SetupMethod m, double hi = 0, double kappa = 0, double omega = 0, double phi = 0)
        {
            return new Setup("S", m, station, "sn", "type", "fw", hi, kappa, omega, phi);
        }

        static TargetScanResult Scan(Setup s, SensorVector c, string id = "T", double ht = 0, bool upsideDown = false)
        {
            return new TargetScanResult(Guid.NewGuid(), Guid.Empty, s.ProjectId, s.Id, Guid.NewGuid(), DateTime.Now)
            {
                Face = Face.I, MeasuredCenterFaceI = c, UpsideDown = upsideDown, Name = id,
                Target = new Target(id, "BW", TargetFitType.BlackWhite, 0.1524, ht, 0)
            };
        }

        // Sensor vector of an untilted setup (orientation kappa) to a target at (e, n, h) from the station.
        static SensorVector Aim(double e, double n, double h, double kappa, double hi = 0, double ht = 0)
        {
            // The project offset (e, n) is turned by kappa in the x–y plane, so kappa 0.3 and a
            // target 10 m east give (10·cos 0.3, 10·sin 0.3). Height is measured from the sensor,
            // which stands hi above the station, to the target center, which sits ht above its
            // point.
            return SensorVector.FromXYZ(e * Cos(kappa) - n * Sin(kappa), e * Sin(kappa) + n * Cos(kappa), h - hi + ht);
        }

        static CalculateSetupResult SetupResult(Setup s, TargetScanResult[] scans, Coordinate[] known)
        {
            // Makes one backsight per scan, pairing the scan center with the known coordinate at
            // the same index, or with none when known is null.
            var station = s.StationPoint.CurrentCoordinate;
            return new CalculateSetupResult(Guid.NewGuid(), Guid.Empty, s.ProjectId, s.Id, Guid.NewGuid(), DateTime.Now)
            {
                Setup = s,
                Backsights = scans.Select((sc, i) => new Backsight(station, sc, sc.Center, true, known == null ? null : known[i])).ToArray()
            };
        }

        // The caller's resection solver: a least-squares fit of position and kappa (no tilt).
        static CalcResectionResult Solve(SensorVector[] v, Coordinate[] c, bool sixParameters, bool upsideDown)
        {
            // Centroids of the measured vectors and of the known coordinates; the fit below works
            // on offsets from them.
            double vx = v.Average(a => a.X), vy = v.Average(a => a.Y), vz = v.Average(a => a.Z);
            double ce = c.Average(a => a.Easting), cn = c.Average(a => a.Northing), ch = c.Average(a => a.Height);
            double sin = 0, cos = 0;
            for (int i = 0; i < v.Length; i++)
            {
                double ax = v[i].X - vx, ay = v[i].Y - vy, bx = c[i].Easting - ce, by = c[i].Northing - cn;
                // Dot and cross sums of the centered pairs; their Atan2 is the rotation that best
                // maps measured offsets onto known ones. For vectors built by Aim with kappa 0.3
                // both sums share the factor |b|², so k comes out as 0.3.
                cos += ax * bx + ay * by;
                sin += ay * bx - ax * by;
            }
            double k = Atan2(sin, cos);
            // The station is the known centroid minus the measured centroid turned back by k, and
            // its height is the mean known height minus the mean measured Z. The sigma is fixed,
            // and phi is π for an upside-down setup.
            return new CalcResectionResult
            {
                Coordinate = Coordinate.FromXYZ(CoordinateType.SetupCalculated, ce - (vx * Cos(k) + vy * Sin(k)),
                    cn - (-vx * Sin(k) + vy * Cos(k)), ch - vz, new Sigma(0.001, 0.001, 0.002)),
                Kappa = k, Phi = upsideDown ? PI : 0
            };
        }

        [Fact]
        public void SetAzimuthOrientsOnTheUserAzimuthAlsoUpsideDown()
        {
            var st = Pt("S", 100, 200, 50);
            var setup = MakeSetup(st, SetupMethod.SetAzimuth, 1.5);
            var scan = Scan(setup, SensorVector.FromAzElDist(0.4, 0, 10), "B", 1.5);
            var result = SetupResult(setup, new[] { scan }, null);

            // set azimuth needs no known coordinates
            result.Recalculate(1.5, new[] { scan }, new Coordinate[0]);
            // The orientation is the user azimuth minus the measured azimuth, 1.5 − 0.4 = 1.1.
            // Project azimuth runs from north toward east, with sine for easting and cosine for
            // northing.
            Assert.Equal(1.1, setup.Orientation, 7);
            Assert.Equal(SetupMethod.SetAzimuth, setup.Method);
            Assert.Equal(100 + 10 * Sin(1.5), scan.Center.Easting, 6);
            Assert.Equal(200 + 10 * Cos(1.5), scan.Center.Northing, 6);
            // At zero elevation the instrument and target heights, both 1.5, cancel, so the center
            // keeps the station height of 50.
            Assert.Equal(50, scan.Center.Height, 6);
            Assert.Equal(10, result.Backsights[0].MeasuredDistance.Distance, 6);
            // With no known coordinate, the backsight has no original distance.
            Assert.Null(result.Backsights[0].OrgDistance);

            // upside down the backsight still lies at the user azimuth
            var hanging = MakeSetup(st, SetupMethod.SetAzimuth);
            var down = Scan(hanging, SensorVector.FromAzElDist(0.4, 0.1, 10), "B", 0, true);
            SetupResult(hanging, new[] { down }, null).Recalculate(1.5, new[] { down }, new Coordinate[0]);
            // An upside-down scan sets phi to π, and recalculating with an upright scan sets it
            // back to 0.
            Assert.Equal(PI, hanging.Phi);
            Assert.Equal(1.5, (down.Center - st.CurrentCoordinate).Direction.Az, 6);
            var upright = Scan(hanging, SensorVector.FromAzElDist(0.4, 0, 10), "B");
            SetupResult(hanging, new[] { upright }, null).Recalculate(1.5, new[] { upright }, new Coordinate[0]);
            Assert.Equal(0, hanging.Phi);

            // a scan of another setup is refused
            var foreign = Scan(MakeSetup(st, SetupMethod.SetAzimuth), SensorVector.FromAzElDist(0.4, 0, 10));
            // The foreign scan carries another setup's id than the result's setup.
            Assert.Throws<ArgumentException>(() => result.Recalculate(1.5, new[] { foreign }, new Coordinate[0]));
        }

        [Fact]
        public void KnownBacksightOrientsAndFollowsTargetAndInstrumentHeights()
        {
            const double kappa = 0.3, hi = 1.5, ht = 1.2;
            var setup = MakeSetup(Pt("S", 100, 200, 50), SetupMethod.KnownBacksight, hi);
            var known = new[] { Coordinate.FromXYZ(CoordinateType.Imported, 110, 200, 51), Coordinate.FromXYZ(CoordinateType.Imported, 100, 190, 49) };
            var scans = new[] { Scan(setup, Aim(10, 0, 1, kappa, hi, ht), "B1", ht), Scan(setup, Aim(0, -10, -1, kappa, hi, ht), "B2", ht) };
            var result = SetupResult(setup, scans, known);

            // NaN is passed as the user azimuth, and the orientation is recovered from the known
            // points as kappa.
            result.Recalculate(double.NaN, scans, known);
            Assert.Equal(kappa, setup.Orientation, 7);
            Assert.Equal(0, setup.Phi);
            // B1's measured Z is 1 − 1.5 + 1.2 = 0.7, so its center height is 50 + 1.5 + 0.7 − 1.2
            // = 51.
            Assert.Equal(51, scans[0].Center.Height, 6);
            Assert.All(result.Backsights, b => Assert.Equal(0, b.DeltaSlopeDistance, 6));
            Assert.Equal(CalculateSetupResultState.OK, result.CalculateSetupResultState);

            // a lower target puts the measured center higher
            Assert.True(result.ChangeTargetHeight("B1", 1.0));
            // The same measurement with target height 1.0 gives 50 + 1.5 + 0.7 − 1.0 = 51.2. Delta
            // is measured minus known, so its height part is 51.2 − 51 = 0.2.
            Assert.Equal(51.2, scans[0].Center.Height, 6);
            Assert.Equal(0.2, result.Backsights[0].Delta.Z, 6);
            // An unknown target id changes nothing and returns false.
            Assert.False(result.ChangeTargetHeight("none", 1.0));

            result.ChangeInstrumentHeight(1.7);
            // B2's measured Z is −1 − 1.5 + 1.2 = −1.3, so with instrument height 1.7 its center
            // is 50 + 1.7 − 1.3 − 1.2 = 49.2; the orientation is unaffected.
            Assert.Equal(49.2, scans[1].Center.Height, 6);
            Assert.Equal(kappa, setup.Orientation, 7);

            // a check backsight orients on its single target
            var check = MakeSetup(Pt("C", 100, 200, 50), SetupMethod.CheckBacksight);
            var one = new[] { Scan(check, Aim(0, -10, 0, -0.2)) };
            var checkKnown = new[] { Coordinate.FromXYZ(CoordinateType.Imported, 100, 190, 50) };
            SetupResult(check, one, checkKnown).Recalculate(double.NaN, one, checkKnown);
            Assert.Equal(-0.2, check.Orientation, 7);
            Assert.Equal(SetupMethod.CheckBacksight, check.Method);
        }

        [Fact]
        public void ResectionPlacesTheStationThroughTheCallersSolver()
        {
            // ResectionCalculator is static, so this assignment stays in place for any later fact
            // as well.
            Setup.ResectionCalculator = Solve;
            const double kappa = 0.3;
            var known = new[] { Coordinate.FromXYZ(CoordinateType.Imported, 110, 200, 50),
                Coordinate.FromXYZ(CoordinateType.Imported, 100, 210, 52), Coordinate.FromXYZ(CoordinateType.Imported, 90, 195, 48) };

            foreach (var method in new[] { SetupMethod.Resection, SetupMethod.Resection6Parameter })
            {
                var st = Pt("S", 0, 0, 0);
                var setup = MakeSetup(st, method);
                // The scans aim from the true station (100, 200, 50) with kappa 0.3, while the
                // point starts at the origin, so its position has to come from the solver.
                var scans = known.Select((c, i) => Scan(setup, Aim(c.Easting - 100, c.Northing - 200, c.Height - 50, kappa), "R" + i)).ToArray();
                var result = SetupResult(setup, scans, known);
                result.Recalculate(double.NaN, scans, known);

                Assert.Equal(CoordinateType.SetupCalculated, st.CurrentCoordinate.CoordinateType);
                Assert.Equal(100, st.Easting, 6);
                Assert.Equal(200, st.Northing, 6);
                Assert.Equal(50, st.Height, 6);
                // The result takes its sigma from the solver's coordinate.
                Assert.Equal(0.002, result.Sigma.Height);
                Assert.Equal(kappa, setup.Orientation, 7);
                Assert.Equal(method, setup.Method);
                Assert.All(result.Backsights, b => Assert.Equal(0, b.Delta.Distance, 6));
                Assert.Equal(CalculateSetupResultState.OK, result.CalculateSetupResultState);
            }

            // a missing scan result is skipped, also when it comes first
            var gap = Pt("G", 0, 0, 0);
            var withGap = MakeSetup(gap, SetupMethod.Resection);
            var gapScans = new TargetScanResult[] { null }.Concat(known.Select(c => Scan(withGap, Aim(c.Easting - 100, c.Northing - 200, c.Height - 50, kappa)))).ToArray();
            // The known list repeats known[0] in front to keep its indices aligned with the null
            // first scan, with one flag per pair.
            withGap.CalculateResection(gapScans, new[] { known[0] }.Concat(known).ToArray(), new[] { true, true, true, true }, false);
            Assert.Equal(100, gap.Easting, 6);

            // one target is too few: the station stays and the result says a target is missing
            var lone = Pt("L", 0, 0, 0);
            var single = MakeSetup(lone, SetupMethod.Resection);
            var oneScan = new[] { Scan(single, Aim(10, 0, 0, kappa)) };
            // The scan center is set to the known point itself; one pair is still too few for a
            // resection.
            oneScan[0].Center = known[0];
            var oneKnown = known.Take(1).ToArray();
            var res = SetupResult(single, oneScan, oneKnown);
            res.Recalculate(double.NaN, oneScan, oneKnown);
            Assert.Equal(CoordinateType.Imported, lone.CurrentCoordinate.CoordinateType);
            Assert.Equal(CalculateSetupResultState.MissingTarget, res.CalculateSetupResultState);
        }

        [Fact]
        public void TransformsGoBetweenSensorAndProjectFramesAndBack()
        {
            var st = Pt("S", 100, 200, 50);
            var flat = MakeSetup(st, SetupMethod.SetAzimuth, 0, 0.3);
            // Without tilt, the sensor azimuth is the project azimuth minus kappa, 1.0 − 0.3 =
            // 0.7, and the elevation passes through unchanged.
            var sd = flat.Transform(new Direction(1.0, 0.2));
            Assert.Equal(0.7, sd.Az, 7);
            Assert.Equal(0.2, sd.El, 7);
            Assert.Equal(1.0, flat.Transform(new SensorDirection(0.7, 0.2)).Az, 7);
            // Vector transforms include the station offset. (110, 200, 51) lies (10, 0, 1) from
            // the station, at azimuth π/2 in the project frame and π/2 − 0.3 in the sensor frame,
            // at a distance of √(10² + 1²) = √101.
            var sv = flat.Transform(Vector.FromXYZ(110, 200, 51));
            Assert.Equal(PI / 2 - 0.3, sv.Direction.Az, 7);
            Assert.Equal(Sqrt(101), sv.Distance, 7);
            var p = flat.Transform(sv);
            Assert.Equal(110, p.X, 7);
            Assert.Equal(200, p.Y, 7);
            Assert.Equal(51, p.Z, 7);
            // Window transforms move only the center; the widths stay.
            var win = flat.Transform(new HxWindow(new Direction(1.0, 0.2), 0.1, 0.05));
            Assert.Equal(0.7, win.Center.Az, 7);
            Assert.Equal(0.1, win.DeltaAz);
            Assert.Equal(1.0, flat.Transform(win).Center.Az, 7);
            Assert.Throws<ArgumentNullException>(() => flat.Transform(Vector.FromXYZ(0, 0, 0)));
            // For a turn by kappa alone the quaternion is (cos(κ/2), 0, 0, −sin(κ/2)). The
            // rotation matrix keeps the vertical axis, so its [2,2] entry is 1.
            Assert.Equal(new[] { Cos(0.15), 0, 0, -Sin(0.15) }, flat.Quaternion, new DoubleComparer());
            Assert.Equal(1, flat.GetRotationMatrix()[2, 2], 12);

            var tilted = MakeSetup(st, SetupMethod.Resection6Parameter, 0, 0.3, 0.02, -0.01);
            var s = SensorVector.FromAzElDist(0.5, 0.1, 20);
            // With omega and phi tilting the setup, a sensor vector sent to the project frame and
            // back comes out unchanged. A direction's elevation, though, no longer passes through
            // as it is.
            var back = tilted.Transform(tilted.Transform(s));
            Assert.Equal(s.X, back.X, 7);
            Assert.Equal(s.Y, back.Y, 7);
            Assert.Equal(s.Z, back.Z, 7);
            var dir = tilted.Transform(new SensorDirection(0.5, 0.1));
            Assert.NotEqual(0.1, dir.El, 4);
            var dirBack = tilted.Transform(dir);
            Assert.Equal(0.5, dirBack.Az, 7);
            Assert.Equal(0.1, dirBack.El, 7);
            // The quaternion stays unit length under tilt.
            Assert.Equal(1, tilted.Quaternion.Sum(q => q * q), 9);

            // upside down (phi = pi) mirrors the azimuth and the elevation
            var hanging = MakeSetup(st, SetupMethod.KnownBacksight, 0, 0.3, 0, PI);
            var ud = hanging.Transform(new SensorDirection(0.4, 0.1));
            // Upside down, the azimuth becomes −(0.4 + 0.3) = −0.7 and the elevation changes sign.
            Assert.Equal(-0.7, ud.Az, 7);
            Assert.Equal(-0.1, ud.El, 7);
            var udBack = hanging.Transform(ud);
            Assert.Equal(0.4, udBack.Az, 7);
            Assert.Equal(0.1, udBack.El, 7);
        }

        /// <summary>
        /// Tolerant comparer for the quaternion sequence. Every value hashes to 0 because values
        /// within 1e-8 count as equal and must share a hash.
        /// </summary>
        class DoubleComparer : IEqualityComparer<double>
        {
            public bool Equals(double a, double b) { return Abs(a - b) < 1e-8; }
            public int GetHashCode(double d) { return 0; }
        }

        [Fact]
        public void TargetCoordinatesFollowSetupAndTargetHeight()
        {
            const double kappa = 0.3, hi = 1.5;
            var st = Pt("S", 100, 200, 50);
            var setup = MakeSetup(st, SetupMethod.SetAzimuth, hi, kappa);
            var scan = Scan(setup, SensorVector.FromAzElDist(0.4, 0.01, 10));
            scan.Face = Face.I | Face.II;
            scan.MeasuredCenterFaceII = SensorVector.FromAzElDist(0.4002, 0.0102, 10.002);
            scan.NormalVectorFaceI = SensorVector.FromXYZ(0, -1, 0);
            scan.NormalVectorFaceII = SensorVector.FromXYZ(0, -1, 0.02);
            scan.Target = new Target("T", "BW", TargetFitType.BlackWhite, 0.1524, 1.3, 0.05);
            var changed = new List<string>();
            scan.PropertyChanged += (o, e) => changed.Add(e.PropertyName);

            var mc = scan.MeasuredCenter;
            // With both faces present, the measured center and the normal vector are face
            // averages; the normals' Z values of 0 and 0.02 give 0.01.
            Assert.Equal((scan.MeasuredCenterFaceI.X + scan.MeasuredCenterFaceII.X) / 2, mc.X, 12);
            Assert.Equal(0.01, scan.NormalVector.Z, 12);
            scan.RecalculateCenterCoordinates(setup);
            Assert.Equal(100 + mc.HorizontalDistance * Sin(mc.Direction.Az + kappa), scan.Center.Easting, 6);
            Assert.Equal(200 + mc.HorizontalDistance * Cos(mc.Direction.Az + kappa), scan.Center.Northing, 6);
            // The target's total height, 1.3 + 0.05 = 1.35, is taken off the height at sensor
            // level, 50 + hi + Z. Each face center follows the same rule from its own vector.
            Assert.Equal(50 + hi + mc.Z - 1.35, scan.Center.Height, 6);
            Assert.Equal(50 + hi + scan.MeasuredCenterFaceI.Z - 1.35, scan.CenterFaceI.Height, 6);
            Assert.Contains("Center", changed);

            var id = scan.Center.Id;
            scan.ChangeTargetHeight(setup, 1.0);
            // A new target height of 1.0 keeps the 0.05 part, so 1.05 is subtracted, and the
            // center keeps its id.
            Assert.Equal(50 + hi + mc.Z - 1.05, scan.Center.Height, 6);
            Assert.Equal(id, scan.Center.Id);

            // upside down on a level setup the direction turns by pi and the elevation flips
            var ground = scan.GetVectorToTargetGround(setup, mc, true, true);
            Assert.Equal(AngleHelper.ConvertToSignedRadian(mc.Direction.Az + kappa + PI), ground.Direction.Az, 6);
            Assert.Equal(hi - mc.Z - 1.05, ground.Z, 6);
            // The static form with hi 1.5, sensor Z 0.2 and upside down gives −1.5 + 0.2 + 1.05 =
            // −0.25.
            Assert.Equal(-hi + 0.2 + 1.05, TargetScanResult.GetSensorVectorToTargetGround(hi, SensorVector.FromXYZ(3, 4, 0.2), scan.Target, true).Z, 9);

            // without the scale factor the measured center is unscaled first
            scan.EnvironmentalCorrection = new EnvironmentalCorrection(12, 1013, 0, 0, 100, 0, true);
            // With 100 in the fifth place and true as the last argument, the correction scales
            // ranges by 1.0001 (100 ppm), so the horizontal distance shrinks by that factor.
            Assert.Equal(mc.HorizontalDistance / 1.0001, scan.GetVectorToTargetGround(setup, mc, false).HorizontalDistance, 5);

            // one face missing: no center and a bad state
            scan.MeasuredCenterFaceII = null;
            Assert.Null(scan.MeasuredCenter);
            Assert.Equal(TargetScanResultState.Bad, scan.TargetScanResultState);

            // A frozen scan refuses changes of height, center and target id, yet setting the id it
            // already has passes.
            scan.Freezed = true;
            Assert.Throws<InvalidOperationException>(() => scan.ChangeTargetHeight(setup, 1.2));
            Assert.Throws<InvalidOperationException>(() => scan.RecalculateCenterCoordinates(setup));
            Assert.Throws<InvalidOperationException>(() => scan.ChangeTargetId("X"));
            scan.ChangeTargetId("T");
        }

        [Fact]
        public void TargetCatalogueGivesDefaultsPerScannerAndFitType()
        {
            // One scanner type has four factory defaults; fit types map to user target ids and
            // default diameters, and NoDef has no diameter.
            Assert.Equal(4, TargetType.FactoryDefaults[ScannerType.ScanStationP16].Count());
            Assert.Contains(TargetType.BWTwinTop, TargetType.FactoryDefaults[ScannerType.ScanStationP20]);
            Assert.Equal(TargetClass.System, TargetType.HdsSphere.Class);
            Assert.Equal(TargetClass.User, new TargetType("mine", 0, 0, TargetFitType.BlackWhite, 0.15).Class);
            Assert.Equal(FactoryDefaultTargetId.BwTarget4InchUser, TargetType.TargetFitTypeToTargetId(TargetFitType.BlackWhite4));
            Assert.Equal(FactoryDefaultTargetId.HdsSphere_user, TargetType.TargetFitTypeToTargetId(TargetFitType.Hds6));
            Assert.Equal(0.1143, TargetFitType.BlackWhite4.GetDefaultDiameter());
            Assert.Equal(0.0762, TargetFitType.Hds3.GetDefaultDiameter());
            Assert.Throws<NotImplementedException>(() => TargetFitType.NoDef.GetDefaultDiameter());
        }

        [Fact]
        public void DistanceStatisticsUseTheMedianAndSkipFailedSamples()
        {
            var r = new MeasureDistanceResult(Guid.NewGuid(), Guid.Empty, Pid, Guid.Empty, Guid.NewGuid(), DateTime.Now);
            var n = r.CalculateDirection(new[] { Vector.FromAzElDist(0.10, 0.01, 9), Vector.FromAzElDist(0.12, 0.03, 7),
                Vector.FromAzElDist(0.14, 0.02, 5), Vector.FromAzElDist(0.16, 0.02, 3), Vector.FromXYZ(0, 0, 0) });
            // The zero vector counts as a failed sample, which leaves four; the distance is 5, the
            // lower middle value of 3, 5, 7, 9.
            Assert.Equal(4, n);
            Assert.Equal(5, r.Distance);
            // Azimuth and elevation are plain means: (0.10 + 0.12 + 0.14 + 0.16)/4 = 0.13 and
            // (0.01 + 0.03 + 0.02 + 0.02)/4 = 0.02.
            Assert.Equal(0.13, r.Direction.Az, 12);
            Assert.Equal(0.02, r.Direction.El, 12);
            // The spreads divide by the count. Distance deviations from 5 are 4, 2, 0 and −2,
            // giving √(24/4) = √6, and azimuth deviations from 0.13 give √(0.002/4) = √0.0005.
            Assert.Equal(Sqrt(6), r.DistanceStdDev, 12);
            Assert.Equal(Sqrt(0.0005), r.AzStdDev, 12);

            // With only failed samples everything is zero, while an empty array throws.
            Assert.Equal(0, r.CalculateDirection(new[] { Vector.FromXYZ(0, 0, 0) }));
            Assert.Equal(0, r.Distance);
            Assert.Equal(0, r.DistanceStdDev);
            Assert.Throws<ArgumentException>(() => r.CalculateDirection(new Vector[0]));
        }

        [Fact]
        public void CaAHelpersBuildTwoFaceResultsAndTheSetupResult()
        {
            var setup = MakeSetup(Pt("S", 0, 0, 0), SetupMethod.SetAzimuth);
            var fI = SensorVector.FromAzElDist(0.4, 0.1, 10);
            var fII = SensorVector.FromAzElDist(0.40002, 0.1001, 10.001);
            // Four tilt values are passed, and the fourth, 4e-5, appears as the face II cross tilt
            // at the target center.
            var r = CaAHelper.CreateTargetScanResult(setup, new List<double> { 1e-5, 2e-5, 3e-5, 4e-5 }, 21.5, "T1", 1.2, TargetType.BlackWhite, fI, fII);
            Assert.True(r.HasTwoFaces);
            Assert.Equal(TargetScanResultState.OK, r.TargetScanResultState);
            // The setup sits at the origin with no orientation, so the center easting equals the
            // averaged sensor X.
            Assert.Equal((fI.X + fII.X) / 2, r.Center.Easting, 12);
            Assert.Equal(1.2, r.Target.TotalHeight);
            Assert.Equal(0.4, r.Window.Center.Az, 7);
            Assert.Equal(4e-5, r.RawTiltAtTargetCenterFaceII.Cross, 8);

            var tilt = new Tilt(Tilt.Statuses.Ok, 0, 1e-5, 1e-5, 0);
            var caa = CaAHelper.CreateCaATargetScanResult(r, new CaATargetData(tilt, tilt, 20));
            // Face differences: the azimuth gap 0.40002 − 0.4 = 2e-5 is scaled by the cosine of
            // the 0.1 elevation, the elevation gap is 0.1001 − 0.1 = 1e-4, and the distance is the
            // 3D gap between the face vectors.
            Assert.Equal(2e-5 * Cos(0.1), caa.TwoFaceDeviationInAzimuth.Value, 8);
            Assert.Equal(1e-4, caa.TwoFaceDeviationInElevation.Value, 8);
            Assert.True(caa.IsTwoFaceDeviationInRanage);
            Assert.Equal(Sqrt(Pow(fI.X - fII.X, 2) + Pow(fI.Y - fII.Y, 2) + Pow(fI.Z - fII.Z, 2)), caa.TwoFaceDeviationInDistance.Value, 12);
            Assert.Equal(20, caa.Temperature);
            var far = CaAHelper.CreateTargetScanResult(setup, new List<double> { 0, 0, 0, 0 }, 20, "T2", 0, TargetType.BlackWhite, fI, SensorVector.FromAzElDist(0.4, 0.1005, 10));
            // An elevation gap of 5e-4 is out of range.
            Assert.False(CaAHelper.CreateCaATargetScanResult(far, new CaATargetData(tilt, tilt, 20)).IsTwoFaceDeviationInRanage);

            // The setup result gets the name, a fresh activity id, an empty execution context and
            // the Finished state. Its one backsight holds the very scan object passed in.
            var sr = CaAHelper.CreateTargetScanSetupResult("CaA", setup, new[] { caa });
            Assert.Equal("CaA", sr.Name);
            Assert.NotEqual(Guid.Empty, sr.ActivityId);
            Assert.Equal(Guid.Empty, sr.ExecutionContext);
            Assert.Equal(ResultState.Finished, sr.State);
            Assert.Same(caa, sr.Backsights.Single().Scan);
        }

        [Fact]
        public void TraverseBookkeepingMovesClosesAbortsAndRemoves()
        {
            // Measured coordinates in the plane; the legs below are 5 long from (0,0) to (3,4) and
            // 6 long from (3,4) to (3,10).
            Func<double, double, Coordinate> c = (e, n) => Coordinate.FromXYZ(CoordinateType.Measured, e, n, 0);
            Guid s0 = Guid.NewGuid(), s1 = Guid.NewGuid(), s2 = Guid.NewGuid(), s3 = Guid.NewGuid();
            var t = new Traverse(Pid, "T");
            var changed = new List<string>();
            ((System.ComponentModel.INotifyPropertyChanged)t).PropertyChanged += (o, e) => changed.Add(e.PropertyName);
            t.AddTraverseSetupWithoutForesight(s0, c(0, 0));
            // Moving needs a foresight at the current setup, and after a move one is needed again.
            Assert.False(t.CanMove());
            Assert.True(t.CanAbort());
            t.AddForesightToCurrentSetup(Guid.NewGuid(), false);
            Assert.True(t.CanMove());
            t.Move();
            Assert.True(t.IsMoved);
            Assert.Contains("CurrentStationIdx", changed);
            Assert.False(t.CanMove());
            t.AddTraverseSetup(s1, Guid.NewGuid(), c(3, 4), false);
            Assert.Equal(5, t.Distance, 9);
            t.Move();
            t.AddTraverseSetup(s2, Guid.NewGuid(), c(3, 10), true);
            Assert.Equal(11, t.Distance, 9);
            // A setup added as a control point allows closing, and a setup id already in the
            // traverse is refused.
            Assert.True(t.CanClose());
            Assert.Throws<ArgumentException>(() => t.AddTraverseSetup(s2, Guid.Empty, c(3, 10), false));

            // moving back clears the foresight of the station moved from
            t.Move();
            t.MoveBack();
            Assert.False(t.IsMoved);
            Assert.Equal(Guid.Empty, t.GetCurrentSetup().ForesightResultId);
            Assert.Equal(s2, t.GetCurrentSetup().SetupId);

            // removing the current station removes that one and leaves the traverse ready for a new setup
            t.RemoveCurrentStation();
            Assert.True(t.IsMoved);
            // After the removal the traverse is back in the moved state, so s2 can be added again
            // below.
            Assert.Equal(new[] { s0, s1 }, t.TraverseSetups.Select(x => x.SetupId));
            Assert.Equal(s1, t.GetPreviousSetup().SetupId);

            t.AddTraverseSetup(s2, Guid.NewGuid(), c(3, 10), true);
            t.Move();
            Assert.True(t.IsCurrentStationControlPoint());
            t.AddTraverseSetupWithoutForesight(s3, c(6, 14));
            // A setup after the control point forces a close, and moving or aborting is no longer
            // allowed.
            Assert.True(t.MustClose());
            Assert.False(t.CanMove());
            Assert.False(t.CanAbort());
            t.Close();
            Assert.Equal(TraverseState.Closed, t.State);
            Assert.False(t.CanClose());

            // an aborted traverse hides its results until it is opened again without its last station
            var a = new Traverse(Pid, "A");
            a.AddTraverseSetup(s0, Guid.NewGuid(), c(0, 0), false);
            a.Move();
            a.AddTraverseSetupWithoutForesight(s1, c(3, 4));
            Assert.True(a.CanAbort());
            a.Abort();
            // Results are hidden as a NaN azimuth difference and −1 in the closing error;
            // reopening drops s1, which leaves one station and zero distance.
            Assert.True(double.IsNaN(a.DeltaAz));
            Assert.Equal(-1, a.ClosingError.X);
            Assert.True(a.CanOpen());
            a.Open();
            Assert.Equal(TraverseState.Open, a.State);
            Assert.Equal(1, a.NoOfStations);
            Assert.Equal(0, a.Distance);
        }

        /// <summary>
        /// Hands the given stations to the base class keyed and sorted by station index, and stores
        /// nothing, so the facts run without persistence.
        /// </summary>
        class Calculator : TraverseCalculatorBase
        {
            readonly ITraverseStation[] given;
            public Calculator(Traverse traverse, params ITraverseStation[] stations) { Traverse = traverse; given = stations; }
            protected override void InitializeTraverseStations() { _stations = new SortedList<int, ITraverseStation>(given.ToDictionary(s => s.StationIndex)); }
            protected override void StoreTraverseStations() { }
        }

        /// <summary>
        /// Traverse station for point p, whose foresight scan center is the given foresight
        /// coordinate and whose single backsight result measures the backsight coordinate; the
        /// backsight and side shot lists start empty.
        /// </summary>
        static TraverseStation Station(int i, Point p, bool last, bool cp, Coordinate backsight, Coordinate foresight, Point foresightPoint = null)
        {
            var setup = MakeSetup(p, SetupMethod.KnownBacksight);
            var fs = Scan(setup, SensorVector.FromXYZ(0, 1, 0));
            fs.Center = foresight;
            return new TraverseStation(i, setup, last, cp)
            {
                Backsights = new List<Point>(), Sideshots = new List<Point>(), Foresight = foresightPoint, ForesightScan = fs,
                BacksightResults = new List<Backsight> { new Backsight(p.CurrentCoordinate, fs.Target, backsight, true, null) }
            };
        }

        [Fact]
        public void TraverseClosedOnAControlPointIsAdjustedByItsClosingError()
        {
            Func<double, Coordinate> at = n => Coordinate.FromXYZ(CoordinateType.Measured, 0, n, 0);
            var a = Pt("A", 0, 0, 0);
            var p1 = Pt("P1", 0, 10, 0, CoordinateType.Measured);
            var cp = Pt("C", 0, 20, 0);
            var side = Pt("side", 5, 10, 0, CoordinateType.Measured);
            // the leg from P1 to C was measured 0.1 m too long; the last station looks onto a known point
            var st0 = Station(0, a, false, false, at(-10), at(10));
            var st1 = Station(1, p1, false, false, at(0), at(20.1));
            var st2 = Station(2, cp, true, true, at(10), at(30), Pt("F", 0, 30, 0));
            st1.Sideshots.Add(side);
            var traverse = new Traverse(Pid, "T");
            // Each station enters the traverse with its own control point flag, so C is the point
            // that closes it.
            foreach (var s in new[] { st0, st1, st2 })
                traverse.AddTraverseSetup(s.Setup.Id, Guid.NewGuid(), s.StationPoint.CurrentCoordinate, s.IsTraverseControlPoint);
            traverse.Close();
            var calc = new Calculator(traverse, st0, st1, st2);

            calc.CalculateTraverseResults();
            // The test expects no azimuth error, −0.05 in northing, and a traverse distance of 20.
            Assert.Equal(0, traverse.DeltaAz, 9);
            Assert.Equal(-0.05, traverse.ClosingError.Y, 9);
            Assert.Equal(0, traverse.ClosingError.X, 9);
            Assert.Equal(20, traverse.Distance, 9);

            calc.Adjust();
            Assert.Equal(TraverseState.Adjusted, traverse.State);
            // The correction grows with distance along the traverse. P1 lies 10 of 20.05 m in, so
            // it moves by 10/20.05 of the 0.05 error, while the control point C stays at 20.
            double share = 10 / 20.05 * 0.05;
            Assert.True(p1.IsTraverseAdjustedPoint);
            Assert.Equal(10 - share, p1.Northing, 9);
            Assert.Equal(20, cp.Northing, 9);
            // The side shot from P1 moves by the same share as its station, and only in northing.
            Assert.Equal(10 - share, side.Northing, 9);
            Assert.Equal(5, side.Easting, 9);
            Assert.Equal(20, traverse.AdjustedDistance, 9);

            // recalculating reverts, recomputes and adjusts again without a new coordinate version
            Assert.True(calc.RecalculateTraverseResults());
            // There are two versions: the measured one and the single adjusted coordinate, which
            // is reused rather than added again.
            Assert.Equal(2, p1.Coordinates.Count());
            Assert.Equal(10 - share, p1.Northing, 9);

            calc.Unadjust();
            Assert.Equal(TraverseState.Closed, traverse.State);
            // Unadjusting returns the points to their measured values and clears the adjusted
            // distance.
            Assert.Equal(10, p1.Northing, 9);
            Assert.Equal(10, side.Northing, 9);
            Assert.Equal(0, traverse.AdjustedDistance);
        }

        [Fact]
        public void OpenTraverseSpreadsTheCompassErrorByStationOrder()
        {
            Func<double, Coordinate> at = n => Coordinate.FromXYZ(CoordinateType.Measured, 0, n, 0);
            var p1 = Pt("P1", 0, 10, 0, CoordinateType.Measured);
            var p2 = Pt("P2", 0, 20, 0, CoordinateType.Measured);
            var known = Pt("F", 0, 30, 0);
            known.ChangeToControlPoint();
            var st0 = Station(0, Pt("A", 0, 0, 0), false, false, at(-10), at(10));
            var st1 = Station(1, p1, false, false, at(0), at(20));
            var st2 = Station(2, p2, true, false, at(10), at(30.06), known);
            var traverse = new Traverse(Pid, "T");
            var calc = new Calculator(traverse, st0, st1, st2);
            // Before any setup is in the traverse, recalculation reports false.
            Assert.False(calc.RecalculateTraverseResults());
            foreach (var s in calc.Stations.Values)
                traverse.AddTraverseSetup(s.Setup.Id, Guid.NewGuid(), s.StationPoint.CurrentCoordinate, false);
            traverse.Close();

            Assert.True(calc.RecalculateTraverseResults());
            // An open traverse has no azimuth difference, and the foresight onto F measured at
            // 30.06 against 30 gives −0.06.
            Assert.True(double.IsNaN(traverse.DeltaAz));
            Assert.Equal(-0.06, traverse.ClosingError.Y, 9);
            calc.Adjust();
            // Spread by station order: P1, station 1 of 3, takes −0.02 and P2, station 2, takes
            // −0.04.
            Assert.Equal(10 - 0.02, p1.Northing, 9);
            Assert.Equal(20 - 0.04, p2.Northing, 9);
            // a foresight that is no control point moves by the whole error
            Assert.Equal(30, known.Northing, 9);
            Assert.Equal(CoordinateType.TraverseCalculated, known.CurrentCoordinate.CoordinateType);
        }

        [Fact]
        public void PointKeepsVersionedCoordinates()
        {
            var p = Pt("P", 1, 2, 3, CoordinateType.Measured);
            // AddCoordinate makes the new version current, and adding the same instance twice
            // throws.
            var v2 = p.AddCoordinate(CoordinateType.Measured, 1.1, 2, 3);
            Assert.Same(v2, p.CurrentCoordinate);
            Assert.Throws<ArgumentException>(() => p.AddCoordinate(v2));

            // a control point keeps its current coordinate when a new measurement comes in
            p.ChangeToControlPoint();
            p.AddCoordinate(CoordinateType.Measured, 1.2, 2, 3);
            Assert.Equal(1.1, p.Easting);
            // The new measurement is still kept and is reachable as LastMeasuredCoordinates.
            Assert.Equal(1.2, p.LastMeasuredCoordinates.Easting);

            // a traverse-calculated coordinate becomes current; the same one again adds no version
            var before = p.CurrentCoordinate;
            p.AddCoordinate(CoordinateType.TraverseCalculated, 1.05, 2, 3);
            // The version it replaced is kept as UnadjustedCoordinate.
            Assert.True(p.IsTraverseAdjustedPoint);
            Assert.Same(before, p.UnadjustedCoordinate);
            p.RevertToUnadjusted();
            Assert.Equal(1.1, p.Easting);
            p.AddCoordinate(CoordinateType.TraverseCalculated, 1.05, 2, 3);
            // The versions so far are 1, 1.1, 1.2 and 1.05; adding the same adjusted values again
            // reuses the existing version, so the count stays 4.
            Assert.Equal(4, p.Coordinates.Count());
            Assert.Equal(1.05, p.Easting);
            p.AddCoordinate(CoordinateType.TraverseCalculated, 1.05, 2, 3);
            p.RevertToUnadjusted();
            Assert.Equal(1.1, p.Easting);
            var plain = Pt("Q", 1, 2, 3);
            // A point that was never adjusted keeps its coordinate on revert.
            plain.RevertToUnadjusted();
            Assert.Equal(1, plain.Easting);

            var c1 = Coordinate.FromEastingNorthingHeight(CoordinateType.Manual, 10, 20, 30);
            var c2 = Coordinate.FromXYZ(CoordinateType.Manual, 7, 16, 30);
            var d = c1 - c2;
            // Differences of coordinates are vectors: (10, 20, 30) − (7, 16, 30) = (3, 4, 0), of
            // length 5. Adding or subtracting a vector shifts the easting by 6 either way.
            Assert.Equal(5, d.Distance);
            Assert.Equal(13, (c2 + Vector.FromXYZ(6, 0, 0)).Easting);
            Assert.Equal(1, (c2 - Vector.FromXYZ(6, 0, 0)).Easting);
            Assert.Equal(20, ((Vector)c1).Northing);
            // Coordinates with equal type and values still compare unequal.
            Assert.NotEqual(c1, Coordinate.FromXYZ(CoordinateType.Manual, 10, 20, 30));

            // Using a point as a station marks it as a station point.
            MakeSetup(p, SetupMethod.SetAzimuth);
            Assert.True(p.IsStationPoint);
        }

        [Fact]
        public void EnvironmentalCorrectionScalesRangesWhenSignificant()
        {
            var ec = new EnvironmentalCorrection(12, 1013, 0, 0, 25, 10, false);
            // The fifth argument, 25, becomes an atmospheric factor of 1 + 25 ppm, so a 100 m
            // range reads 100.0025. Asking for the geometric correction too adds the sixth
            // argument's 10 ppm, giving 100.0035, and ApplyToScans makes that the default.
            Assert.True(ec.IsSignificant);
            Assert.Equal(1.000025f, ec.AtmosphericScaleFactor);
            Assert.Equal(100.0025, ec.CalculateRealRangeMeter(100f, false), 4);
            Assert.Equal(100.0035, ec.CalculateRealRangeMeter(100f, true), 4);
            ec.ApplyToScans = true;
            Assert.Equal(100.0035, ec.CalculateRealRangeMeter(100f, false), 4);

            // LsaCorrection is valid but not significant, has the empty id, and leaves ranges
            // unchanged.
            var lsa = EnvironmentalCorrection.LsaCorrection;
            Assert.False(lsa.IsSignificant);
            Assert.True(lsa.IsValid());
            Assert.Equal(Guid.Empty, lsa.Id);
            Assert.Equal(100f, lsa.CalculateRealRangeMeter(100f, true));
            // the short constructor leaves no correction, and no zero factor reaches the range
            Assert.Equal(100f, new EnvironmentalCorrection(20, 1000, 0, 0).CalculateRealRangeMeter(100f, true));
            Assert.Equal(1f, new EnvironmentalCorrection(20, 1000, 0, 0).GeometricScaleFactor);

            // 60 as the first argument or 5000 as the third makes a correction invalid.
            Assert.False(new EnvironmentalCorrection(60, 1013, 0, 0).IsValid());
            Assert.False(new EnvironmentalCorrection(12, 1013, 5000, 0).IsValid());
            // CloneT gives a new id, and equality ignores the id but compares the correction
            // values.
            var copy = ec.CloneT();
            Assert.NotEqual(ec.Id, copy.Id);
            Assert.Equal(ec, copy);
            copy.GeometricCorrectionInPpm = 11;
            Assert.NotEqual(ec, copy);
        }


        [Fact]
        public void ExternalCameraOrientationDataTravelsAsDataContracts()
        {
            var fit = new TargetFit(SensorVector.FromXYZ(1, 2, 3), SensorVector.FromXYZ(0, -1, 0), Distance.FromMeters(3.7), Angle.FromRadian(0.5));
            // A match with a fit error goes into a recalculation request that is round-tripped;
            // the copy must equal the original and keep its pixel, fit and error values.
            var match = new ExtCameraOrientFitMatch(3, 5, fit, new[] { 1f, 2f }, new[] { 0.5f }, new[] { 0.25f }, 0.9f, 1f)
            {
                FitError = new ExtCameraOrientFitError(3, 5, 3, 4)
            };
            var request = Serialization.RoundTrip(new ExtCamFieldOrientReCalculation(new List<ExtCameraOrientFitMatch> { match }, new VCamera()));
            var m = request.Matches.Single();
            Assert.NotNull(request.Orientation);
            Assert.Equal(match, m);
            Assert.Equal(5, m.FitError.Error);
            Assert.Equal(2f, m.Pix[1]);
            Assert.Equal(3, m.TargetFit.Center.Z, 9);
            // Changing the second constructor value alone breaks equality.
            Assert.NotEqual(match, new ExtCameraOrientFitMatch(3, 6, fit, null, null, null, 0, 0));

            // The combining constructor takes the thumbnail from thumb and the match data from
            // match, so TargetIndex 3 and thumbnail byte 7 come back after the trip.
            var thumb = new ExtCamFieldOrientMatchWithThumbnail(1, 2, fit, null, null, null, 1, 1) { Thumbnail = new byte[] { 7 } };
            var result = new ExtCamFieldOrientCalculationResult(Guid.NewGuid(), Guid.Empty, Pid, Guid.Empty, Guid.NewGuid(), DateTime.Now)
            {
                Orientation = new VCamera(), Matches = new List<ExtCamFieldOrientMatchWithThumbnail> { new ExtCamFieldOrientMatchWithThumbnail(thumb, match) }
            };
            var back = Serialization.RoundTrip(result);
            Assert.Equal(7, back.Matches.Single().Thumbnail[0]);
            Assert.Equal(3, back.Matches.Single().TargetIndex);

            // Both constructors refuse a null argument.
            Assert.Throws<ArgumentNullException>(() => new ExtCamFieldOrientCalculation(null));
            Assert.Throws<ArgumentNullException>(() => new ExtCamFieldOrientReCalculation(new ExtCameraOrientFitMatch[0], null));
        }
    }
}
