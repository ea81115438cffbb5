/*
 * Holds the outcome of a setup calculation: the computed setup and its backsights. Recalculate
 * picks the Setup calculation that matches the setup method, then refreshes each backsight against
 * the new station coordinate. Changing a target height or the instrument height rebuilds the scans
 * and original coordinates from the backsights and runs Recalculate again. A frozen result rejects
 * any recalculation.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data {
	[DataContract]
	public class CalculateSetupResult : Result {
		public CalculateSetupResult(Guid resultId, Guid executionContext, Guid projectId, Guid setupId, Guid activityId,
			DateTime begin)
			: base(resultId, executionContext, projectId, setupId, activityId, begin, "") {
		}

		[DataMember]
		public Setup Setup { get; internal set; }

		[DataMember]
		public Backsight[] Backsights { get; internal set; }

		public Sigma Sigma {
			get { return Setup.StationPoint.CurrentCoordinate.Sigma; }
		}

		public CalculateSetupResultState CalculateSetupResultState {
			get {
				// Only backsights with a measured center are counted. Resection needs at least two
				// of them, six-parameter resection three, and any other method one. Example:
				// Resection6Parameter with two measured backsights gives MissingTarget, while
				// three give OK.
				int backsightCount = Backsights.Count(backsight => backsight.MeasuredCenter != null);

				if (backsightCount == 0)
					return CalculateSetupResultState.MissingTarget;

				if (Setup == null)
					return CalculateSetupResultState.MissingTarget;

				if (Setup.Method == SetupMethod.Resection && backsightCount < 2)
					return CalculateSetupResultState.MissingTarget;

				if (Setup.Method == SetupMethod.Resection6Parameter && backsightCount < 3)
					return CalculateSetupResultState.MissingTarget;

				return CalculateSetupResultState.OK;
			}
		}

		/// <summary>
		/// Needs exactly one scan per backsight. For the four listed methods the coordinate count
		/// must also match. Set azimuth uses only scan 0 and the user orientation.
		/// </summary>
		public void Recalculate(double userDefinedOrientation, TargetScanResult[] backsightScans, Coordinate[] orgCoordinates) {
			if (backsightScans == null)
				throw new ArgumentNullException("backsightScans");

			if (orgCoordinates == null)
				throw new ArgumentNullException("orgCoordinates");

			if (Backsights.Length != backsightScans.Length)
				throw new ArgumentException("backsightScans");

			// This check runs after argument validation, so bad arguments raise ArgumentException
			// even on a frozen result.
			if (Freezed)
				throw new InvalidOperationException("Result is already frozen");

			switch (Setup.Method) {
				case SetupMethod.CheckBacksight:
				case SetupMethod.KnownBacksight:
				case SetupMethod.Resection:
				case SetupMethod.Resection6Parameter:
					if (Backsights.Length != orgCoordinates.Length)
						throw new ArgumentException("orgCoordinates");
					break;
			}

			switch (Setup.Method) {
				case SetupMethod.CheckBacksight:
					Setup.CalculateCheckBacksight(backsightScans[0], orgCoordinates[0]);
					break;

				case SetupMethod.KnownBacksight:
					// The flags are collected in backsight order, so index i lines up with the
					// scans and coordinates at the same index.
					bool[] usedBacksights1 = Backsights.Select(bs => bs.UsedForCalculation).ToArray();
					Setup.CalculateKnownBacksight(backsightScans, orgCoordinates, usedBacksights1);
					break;

				case SetupMethod.Resection:
					bool[] usedBacksights2 = Backsights.Select(bs => bs.UsedForCalculation).ToArray();
					Setup.CalculateResection(backsightScans, orgCoordinates, usedBacksights2, false);
					break;

				case SetupMethod.Resection6Parameter:
					bool[] usedBacksights3 = Backsights.Select(bs => bs.UsedForCalculation).ToArray();
					// Passing true selects the six-parameter variant; plain Resection passes
					// false.
					Setup.CalculateResection(backsightScans, orgCoordinates, usedBacksights3, true);
					break;

				case SetupMethod.SetAzimuth:
					Setup.CalculateSetAz(backsightScans[0], userDefinedOrientation);
					break;

				case SetupMethod.StandardSetup:
				case SetupMethod.QuickOrientation:
					// Methods not listed here skip calculation entirely, but the backsights below
					// are still updated.
					throw new NotSupportedException();
			}

			// Read after the calculation, so the backsights are updated against the new station
			// coordinate.
			var station = Setup.StationPoint.CurrentCoordinate;

			for (int i = 0; i < Backsights.Length; i++) {
				// Set azimuth may be given fewer coordinates than backsights; those get none.
				Backsights[i].Update(backsightScans[i].Target, station, i < orgCoordinates.Length ? orgCoordinates[i] : null,
					backsightScans[i].Center);
			}
		}

		public bool ChangeTargetHeight(string targetId, double newTargetHeight) {
			// Takes the first backsight whose target id equals targetId. Returns false if there is
			// no such backsight.
			Backsight backsight = Backsights.FirstOrDefault(a => a.Target.Id == targetId);

			if (backsight == null) {
				return false;
			}

			backsight.Scan.ChangeTargetHeight(Setup, newTargetHeight);

			TargetScanResult[] scans = Backsights.Select(b => b.Scan).ToArray();
			Coordinate[] orgCoords = Backsights.Select(b => b.OrgCoordinates).ToArray();

			if (Setup != null) {
				Recalculate(Setup.UserDefinedOrientation, scans, orgCoords);
				return true;
			}

			return false;
		}

		public void ChangeInstrumentHeight(double newHeightOverPoint) {
			// The height is set before Recalculate so the calculation uses it. The existing user
			// orientation is reused.
			Setup.HeightOverPoint = newHeightOverPoint;
			TargetScanResult[] scans = Backsights.Select(b => b.Scan).ToArray();
			Coordinate[] orgCoords = Backsights.Select(b => b.OrgCoordinates).ToArray();

			Recalculate(Setup.UserDefinedOrientation, scans, orgCoords);
		}
	}
}
