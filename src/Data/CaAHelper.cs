/*
 * Builds CaATargetScanResult objects in one of two ways: from raw inputs, with fresh ids and tilts
 * taken from a plain list, or by copying a TargetScanResult and adding the tilts and temperature
 * from a CaATargetData. The copying path also derives the two-face deviations in azimuth,
 * elevation and distance from the measured face centres. It then flags whether the elevation
 * deviation is small enough. CreateTargetScanSetupResult wraps such results in a finished
 * CaACalculateSetupResult for one setup. The station enum, the station names and the static Setups
 * map are shared state that the methods here do not read.
 */
using System;
using System.Collections.Generic;
using Alrinor.Scanning;
using Alrinor.Scanning.Data;

namespace Alrinor.Scanning.Data
{
    public static class CaAHelper
    {
        public const string CaaScanWorld1 = "SW-001";
        public const string CaaScanWorld2 = "SW-002";

        public static string CaaStation1Name = "Station-001";
        public static string CaaStation2Name = "Station-002";

        /// <summary>
        /// The Setups map starts empty, and no method in this class adds entries to it.
        /// </summary>
        static CaAHelper()
        {
            Setups = new Dictionary<CaAStation, Setup>();
        }

        public enum CaAStation
        {
            Station1,
            Station2
        }

        public static Dictionary<CaAStation, Setup> Setups { get; set; }

        /// <summary>
        /// The tilts list must hold at least four values in radians: indexes 0 and 1 are length and
        /// cross for face I, and indexes 2 and 3 are the same for face II. A shorter list throws
        /// ArgumentOutOfRangeException. Each tilt gets status Ok, timestamp 0 and azimuth 0.
        /// </summary>
        public static CaATargetScanResult CreateTargetScanResult(Setup setup, List<double> tilts, double temperature, string targetId, double targetHeigth, TargetType targetType, SensorVector relativeCenterFaceI, SensorVector relativeCenterFaceII)
        {
            var id = Guid.NewGuid();
            var scanningActivityId = Guid.NewGuid();
            var resultId = Guid.NewGuid();
            return new CaATargetScanResult(id, scanningActivityId, setup.ProjectId, setup.Id, resultId, DateTime.Now)
            {
                Window = new SensorWindow(relativeCenterFaceI.Direction, 0.1, 0.1),
                Name = targetId,
                Face = Face.I | Face.II,
                MeasuredCenterFaceI = relativeCenterFaceI,
                MeasuredCenterFaceII = relativeCenterFaceII,
                Target = new Target(targetId, targetType.Name, targetType.FitType, targetType.Diameter, targetHeigth, 0),
                Temperature = temperature,
                RawTiltAtTargetCenterFaceI = new Tilt(Tilt.Statuses.Ok, 0, tilts[0], tilts[1], 0),
                RawTiltAtTargetCenterFaceII = new Tilt(Tilt.Statuses.Ok, 0, tilts[2], tilts[3], 0),

                    CenterFaceI = new Coordinate(Guid.Empty, CoordinateType.Measured, relativeCenterFaceI.X, relativeCenterFaceI.Y, relativeCenterFaceI.Z, null, false, DateTime.Now),
                    CenterFaceII = new Coordinate(Guid.Empty, CoordinateType.Measured, relativeCenterFaceII.X, relativeCenterFaceII.Y, relativeCenterFaceII.Z, null, false, DateTime.Now),
                    Center = new Coordinate(Guid.Empty, CoordinateType.Measured, (relativeCenterFaceII.X + relativeCenterFaceI.X) / 2, (relativeCenterFaceII.Y + relativeCenterFaceI.Y) / 2, (relativeCenterFaceII.Z + relativeCenterFaceI.Z) / 2, null, false, DateTime.Now)
            };
        }

        /// <summary>
        /// The result is marked Finished as soon as it is created, with an empty execution context and the
        /// current local time as its begin.
        /// </summary>
        public static CaACalculateSetupResult CreateTargetScanSetupResult(string name, Setup setup, IEnumerable<CaATargetScanResult> result)
        {
            var id = Guid.NewGuid();
            var activityId = Guid.NewGuid();
            var executionContext = Guid.Empty;
            var begin = DateTime.Now;
            return new CaACalculateSetupResult(id, executionContext, setup, activityId, begin, result) { State = ResultState.Finished, Setup = setup, Name = name };
        }

        /// <summary>
        /// Creates the CaA targtet scan result. Makes differentiation between measured and calculated values
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static CaATargetScanResult CreateCaATargetScanResult(TargetScanResult result, CaATargetData data)
        {
            // Identity, target and geometric fields are copied from the scan result, while tilt
            // and temperature come from data instead.
            CaATargetScanResult caAResult = new CaATargetScanResult(result.Id, result.ExecutionContext, result.ProjectId,
                result.SetupId, result.ActivityId, result.Begin);
            caAResult.Face = result.Face;
            caAResult.Name = result.Name;
            caAResult.Target = result.Target;
            caAResult.Face = result.Face;
            caAResult.Center = result.Center;
            caAResult.CenterFaceI = result.CenterFaceI;
            caAResult.CenterFaceII = result.CenterFaceII;

            caAResult.MeasuredCenterFaceI = result.MeasuredCenterFaceI;
            caAResult.NormalVectorFaceI = result.NormalVectorFaceI;
            caAResult.MeasuredCenterFaceII = result.MeasuredCenterFaceII;
            caAResult.NormalVectorFaceII = result.NormalVectorFaceII;
            caAResult.PlaneDistanceFaceI = result.PlaneDistanceFaceI;
            caAResult.TargetRotationFaceI = result.TargetRotationFaceI;
            caAResult.PlaneDistanceFaceII = result.PlaneDistanceFaceII;
            caAResult.TargetRotationFaceII = result.TargetRotationFaceII;

            caAResult.RawTiltAtTargetCenterFaceI = data.TiltFace1;
            caAResult.RawTiltAtTargetCenterFaceII = data.TiltFace2;
            caAResult.Temperature = data.Temperature;

            SensorDirection direction1 = result.MeasuredCenterFaceI.Direction;
            SensorDirection direction2 = result.MeasuredCenterFaceII.Direction;
            //Two-face deviation between the scans
            caAResult.TwoFaceDeviationInAzimuth = Math.Abs((direction1.Az - direction2.Az) * Math.Cos(direction1.El));
            caAResult.TwoFaceDeviationInElevation = Math.Abs(direction1.El - direction2.El);
            // Only the elevation deviation decides the flag, checked against 60 arcseconds
            // converted to radians. If the value were null, the HasValue check would make the flag
            // false.
            caAResult.IsTwoFaceDeviationInRanage = caAResult.TwoFaceDeviationInElevation.GetValueOrDefault() < AngleHelper.ArcSec2Rad(60) && caAResult.TwoFaceDeviationInElevation.HasValue;
            // Straight-line distance between the two measured centres; for example, offsets of
            // 0.003, 0.004 and 0 give 0.005.
            caAResult.TwoFaceDeviationInDistance = Math.Sqrt(Math.Pow(result.MeasuredCenterFaceI.X - result.MeasuredCenterFaceII.X, 2) + Math.Pow(result.MeasuredCenterFaceI.Y - result.MeasuredCenterFaceII.Y, 2) + Math.Pow(result.MeasuredCenterFaceI.Z - result.MeasuredCenterFaceII.Z, 2));


            return caAResult;


        }
    }
}
