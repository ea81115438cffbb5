using Alrinor.Scanning.Data;
using System.ServiceModel;

namespace Alrinor.Scanning.Measurement
{
	public static class TargetScanExtension
	{
		public static Vector GetCenter(
			this TargetScanResult targetScanResult,
			IScanStore scanStore,
			bool applyScaleFactor)
		{
			return targetScanResult.GetCenter(scanStore, applyScaleFactor, null);
		}

		public static Vector GetCenterFaceI(
			this TargetScanResult targetScanResult,
			IScanStore scanStore,
			bool applyScaleFactor)
		{
			return targetScanResult.GetCenter(scanStore, applyScaleFactor, Face.I);
		}

		public static Vector GetCenterFaceII(
			this TargetScanResult targetScanResult,
			IScanStore scanStore,
			bool applyScaleFactor)
		{
			return targetScanResult.GetCenter(scanStore, applyScaleFactor, Face.II);
		}

		/// <summary>
		/// A null face selects the combined center rather than a single face.
		/// </summary>
		private static Vector GetCenter(
			this TargetScanResult targetScanResult,
			IScanStore scanStore,
			bool applyScaleFactor,
			Face? face)
		{
			if (targetScanResult.TargetScanResultState != TargetScanResultState.OK)
			{
				return null;
			}

			if (applyScaleFactor)
			{
				// With the flag set, the stored center is returned as is, with no setup lookup.
				return targetScanResult.GetCenterNoScaleFactor(face);
			}

			// The setup is fetched only on the unscaled path. It is needed for the station-based
			// computation, which removes a significant correction once.
			var setup = scanStore.GetSetup(targetScanResult.ProjectId, targetScanResult.SetupId);

			return targetScanResult.GetCenter(setup, face);
		}

		/// <summary>
		/// Gives null when the chosen face has no measured center. Otherwise the result is the
		/// station point's current coordinate plus the vector to the target ground. That vector is
		/// built from the measured center as stored, with the result's UpsideDown flag.
		/// </summary>
		private static Vector GetCenter(this TargetScanResult targetScanResult, Setup setup, Face? face)
		{
			var measuredCenterNoScaleFactor = targetScanResult.GetMeasuredCenterNoScaleFactor(face);
			if (measuredCenterNoScaleFactor == null)
			{
				return null;
			}

			return setup.StationPoint.CurrentCoordinate
				   + targetScanResult
					   .GetVectorToTargetGround(setup, measuredCenterNoScaleFactor, false, targetScanResult.UpsideDown);
		}

		private static Vector GetCenterNoScaleFactor(this TargetScanResult targetScanResult, Face? face)
		{
			switch (face)
			{
				case Face.I:
					// Each stored center is converted to Vector only when present, so a missing
					// face yields null instead of a failed conversion.
					return targetScanResult.CenterFaceI == null ? null : (Vector)targetScanResult.CenterFaceI;
				case Face.II:
					return targetScanResult.CenterFaceII == null ? null : (Vector)targetScanResult.CenterFaceII;
				default:
					return targetScanResult.Center == null ? null : (Vector)targetScanResult.Center;
			}
		}


		public static SensorVector GetMeasuredCenter(
			this TargetScanResult targetScanResult,
			bool applyScaleFactor)
		{
			return targetScanResult.GetMeasuredCenter(applyScaleFactor, null);
		}


		public static SensorVector GetMeasuredCenterFaceI(
			this TargetScanResult targetScanResult,
			bool applyScaleFactor)
		{
			return targetScanResult.GetMeasuredCenter(applyScaleFactor, Face.I);
		}

		public static SensorVector GetMeasuredCenterFaceII(
			this TargetScanResult targetScanResult,
			bool applyScaleFactor)
		{
			return targetScanResult.GetMeasuredCenter(applyScaleFactor, Face.II);
		}

		private static SensorVector GetMeasuredCenter(
			this TargetScanResult targetScanResult,
			bool applyScaleFactor,
			Face? face)
		{
			if (targetScanResult.TargetScanResultState != TargetScanResultState.OK)
			{
				return null;
			}

			if (applyScaleFactor)
			{
				// With the flag set, the measured center is returned exactly as stored.
				return targetScanResult.GetMeasuredCenterNoScaleFactor(face);
			}

			// Removes a significant correction from the measured center of the chosen face.
			return targetScanResult.GetMeasuredCenterForCorrection(face);
		}

		/// <summary>
		/// The correction is removed only when there is a measured center, a correction exists and
		/// it is flagged significant. In every other case the stored measured center, possibly
		/// null, is returned unchanged.
		/// </summary>
		private static SensorVector GetMeasuredCenterForCorrection(
			this TargetScanResult targetScanResult,
			Face? face)
		{
			var environmentalCorrection = targetScanResult.EnvironmentalCorrection;

			var measuredCenter = targetScanResult.GetMeasuredCenterNoScaleFactor(face);

			if (measuredCenter != null && environmentalCorrection != null && environmentalCorrection.IsSignificant)
			{
				return environmentalCorrection.GetUnscaledMeasuredCenter(measuredCenter);
			}

			return measuredCenter;
		}

		private static SensorVector GetMeasuredCenterNoScaleFactor(
			this TargetScanResult targetScanResult,
			Face? face)
		{
			switch (face)
			{
				case Face.I:
					return targetScanResult.MeasuredCenterFaceI;
				case Face.II:
					return targetScanResult.MeasuredCenterFaceII;
				default:
					return targetScanResult.MeasuredCenter;
			}
		}
	}
}
