/*
 * Maps lateral point spacings onto a fixed table of seven resolutions, ordered from coarsest to
 * finest, and steps through that table to pick neighbouring or adjusted entries.
 * GetResolutionIndex is the shared starting point: the next, previous and adjust lookups begin at
 * its index, build an AngularResolution at the given distance, and move along the table while the
 * angle compares within MAX_ANGLE or MIN_ANGLE. Quality types are stepped down through an
 * IQualityCalulations instance after reprojecting the angle to 10 m.
 */
using System.Linq;
using System.Runtime.CompilerServices;
namespace Alrinor.Scanning.Measurement {
    public static class AtObjectQualityCalculations {
        /// <summary>
        /// Bounds for the stepping loops, both given as a spacing at 10 m: 0.4 mm for the lower
        /// bound and 100 mm for the upper.
        /// </summary>
        private static readonly AngularResolution MIN_ANGLE = new AngularResolution( Distance.FromMilliMeters(0.4), Distance.FromMeters(10));
        private static readonly AngularResolution MAX_ANGLE = new AngularResolution( Distance.FromMilliMeters(100), Distance.FromMeters(10));
        /// <summary>
        /// A larger index means a finer spacing.
        /// </summary>
        private static readonly double[] m_resolutions = new double[] {0.02, 0.012, 0.008, 0.005, 0.003, 0.002, 0.001};
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetResolution(int index) {
            return m_resolutions[index];
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetResolutionIndex(double resolution) {
            // Keeps the last match, which is the finest entry not below the input after a 2e-05
            // tolerance; for example, 0.004 gives index 3 (0.005). An input coarser than every
            // entry stays at 0.
            var ret = 0;
            for(var i = 0; i < m_resolutions.Length; i++) {
                if(resolution <= m_resolutions[i] + 2e-05) {
                    ret = i;
                }
            }
            return ret;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static QualityType GetNextLowerQualityType(IQualityCalulations calculations, double verticalResolution, double distance,
                                                          QualityType oldQualityType, RangeScanMode rangeScanMode) {
            var angleResolution = new AngularResolution( Distance.FromMeters(verticalResolution), Distance.FromMeters(distance));
            var angle10 = angleResolution.ReprojectDistance(Distance.FromMeters(10));
            // The index is looked up from the step reprojected to 10 m, but the returned type is
            // built from the original, unprojected angle.
            var index = calculations.GetQualityIndex(oldQualityType, angle10.DistanceStep.Meters, rangeScanMode);
            return calculations.GetQualityType(index - 1, angleResolution, rangeScanMode);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetMaximalValidResolution(double lateralResolution,int numberOfPoints) {
            // Scales the spacing by numberOfPoints/65534, then walks from the finest entry toward
            // coarser ones. It returns the finest entry at least the scaled value, or 0.02 if none
            // is; for example, 0.003 with 65534 points gives 0.003.
            var angle = GetScaledResolution(lateralResolution, numberOfPoints);
            var i = m_resolutions.Count() - 1;
            while(m_resolutions[i] < angle && i > 0) {
                i--;
            }
            return m_resolutions[i];
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double GetScaledResolution(double resolution,int numberOfPoints) {
            return numberOfPoints * resolution / 65534.0;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetNextValidResolution(double lateralResolution, double distance) {
            var index = GetResolutionIndex(lateralResolution) + 1;
            // The input already maps to the finest entry, so nothing finer exists and it is
            // returned unchanged.
            if(index == m_resolutions.Count()) {
                return lateralResolution;
            }
            var angle = new AngularResolution( Distance.FromMeters(m_resolutions[index]), Distance.FromMeters(distance));
            // Keeps moving finer while the angle still compares at or below MAX_ANGLE, stopping at
            // the last entry.
            while(angle <= MAX_ANGLE && index < m_resolutions.Count() - 1) {
                index++;
                angle = new AngularResolution( Distance.FromMeters(m_resolutions[index]), Distance.FromMeters(distance));
            }
            return angle.DistanceStep.Meters;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetPrevValidResolution(double lateralResolution, double distance) {
            var index = GetResolutionIndex(lateralResolution) - 1;
            // Index 0 is rejected here and the loop stops at 1, so this method never returns the
            // coarsest entry's step.
            if(index <= 0) {
                return lateralResolution;
            }
            var angle = new AngularResolution( Distance.FromMeters(m_resolutions[index]), Distance.FromMeters(distance));
            while(angle >= MIN_ANGLE && index > 1) {
                index--;
                angle = new AngularResolution( Distance.FromMeters(m_resolutions[index]), Distance.FromMeters(distance));
            }
            return angle.DistanceStep.Meters;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int AdjustResolutionIndex(double lateralResolution, double distance) {
            // Moves finer first, as in GetNextValidResolution, then coarser while at or above
            // MIN_ANGLE, so the second loop decides the result. The value returned is a table
            // index, not a spacing.
            var index = GetResolutionIndex(lateralResolution);
            var angle = new AngularResolution( Distance.FromMeters(m_resolutions[index]), Distance.FromMeters(distance));
            while(angle <= MAX_ANGLE && index < m_resolutions.Count() - 1) {
                index++;
                angle = new AngularResolution( Distance.FromMeters(m_resolutions[index]), Distance.FromMeters(distance));
            }
            while(angle >= MIN_ANGLE && index > 0) {
                index--;
                angle = new AngularResolution( Distance.FromMeters(m_resolutions[index]), Distance.FromMeters(distance));
            }
            return index;
        }
    }
}
