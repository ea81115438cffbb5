using System;
using System.Runtime.CompilerServices;
using Alrinor.Scanning.Data;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Quality calcultaions on the P20/P30/T30 scanner, based on lookup tables.
    /// </summary>
    public static class P20QualityCalulations
    {
        /// <summary>
        /// Rows are quality profiles 0 to 3, columns follow ResolutionTypesTable order, so both
        /// tables must keep the same column order. Cells holding default(QualityType) or NotDefined
        /// mark combinations with no averaging setting.
        /// </summary>
        private static readonly QualityType[,] qualityTable =
        {
            { // Rows are called quality profile, columns are resultion types
                QualityType.Acc8_MovMean0,
                QualityType.Acc4_MovMean0,
                QualityType.Acc4_MovMean0,
                QualityType.Acc2_MovMean0,
                default(QualityType),
                default(QualityType),
                default(QualityType)
            },
            {
                QualityType.Acc16_MovMean0,
                QualityType.Acc8_MovMean0,
                QualityType.Acc8_MovMean0,
                QualityType.Acc4_MovMean0,
                QualityType.Acc2_MovMean0,
                QualityType.Acc2_MovMean0,
                QualityType.Acc2_MovMean0
            },
            {
                QualityType.Acc32_MovMean0,
                QualityType.Acc16_MovMean0,
                QualityType.Acc16_MovMean0,
                QualityType.Acc8_MovMean0,
                QualityType.Acc4_MovMean0,
                QualityType.Acc4_MovMean0,
                QualityType.NotDefined
            },
            {
                QualityType.NotDefined,
                QualityType.Acc32_MovMean0,
                QualityType.Acc32_MovMean0,
                QualityType.Acc16_MovMean0,
                QualityType.Acc8_MovMean0,
                QualityType.NotDefined,
                QualityType.NotDefined
            }
        };


        /// <summary>
        /// Index i here pairs with index i in SupportedResolutionsTable and with column i of the
        /// quality table; reordering one without the others mismatches lookups.
        /// </summary>
        public static readonly ResolutionType[] ResolutionTypesTable = new[] 
        {
            ResolutionType.PreviewRes,
            ResolutionType.LowRes,
            ResolutionType.MedRes,
            ResolutionType.HighRes,
            ResolutionType.HigherRes,
            ResolutionType.HighestRes,
            ResolutionType.DetailRes
        };


        /// <summary>
        /// Nominal distance steps in meters at 10 m, each half the previous, finest last.
        /// GetResolutionIdx relies on this descending order.
        /// </summary>
        public static readonly double[] SupportedResolutionsTable = new[] 
        { 
            0.05,
            0.025,
            0.0125,
            0.00625,
            0.003125,
            0.00156,
            0.00078 
        };


        /// <summary>
        /// Gives quality type
        /// </summary>
        /// <param name="qualityProfile"></param>
        /// <param name="resolutionType"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static QualityType GetQualityType(int qualityProfile, ResolutionType resolutionType)
        {
            int maxQualityProfile = qualityTable.GetLength(0) - 1;

            // Profiles above the last row are clamped to it. Negative profiles are not clamped and
            // fail on the array access.
            if (qualityProfile > maxQualityProfile)
                qualityProfile = maxQualityProfile;

            // A resolution type missing from the table gives -1, and the array access then throws.
            int resTypeIdx = Array.IndexOf(ResolutionTypesTable, resolutionType);

            return qualityTable[qualityProfile, resTypeIdx];
        }


        /// <summary>
        /// Get quality type for a given quality profile and resolution
        /// </summary>
        /// <param name="qualityProfile"></param>
        /// <param name="resolution"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static QualityType GetQualityType(int qualityProfile, AngularResolution resolution)
        {
            int maxQualityProfile = qualityTable.GetLength(0) - 1;

            if (qualityProfile > maxQualityProfile)
                qualityProfile = maxQualityProfile;

            // Resolutions are compared at a 10 m reference distance, so a step measured at another
            // distance is rescaled before lookup.
            AngularResolution reprojectedRes = resolution.ReprojectDistance(Distance.FromMeters(10));
            int residx = GetResolutionIdx(reprojectedRes.DistanceStep.Meters);
            // This IndexOf returns residx itself, since the table holds distinct values.
            int resIdx = Array.IndexOf(ResolutionTypesTable, ResolutionTypesTable[residx]);

            return qualityTable[qualityProfile, resIdx];
        }


        /// <summary>
        /// Get quality type for a given quality profile and resolution. The resolution must match with a resolutionType.
        /// </summary>
        /// <param name="qualityProfile"></param>
        /// <param name="resolution"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static QualityType GetQualityType(int qualityProfile, double resolution)
        {
            // Unlike the other overloads, the profile is not clamped here, so a profile above 3
            // throws.
            int idx = GetResolutionIdx(resolution);
            int resTypeIdx = Array.IndexOf(ResolutionTypesTable, ResolutionTypesTable[idx]);

            return qualityTable[qualityProfile, resTypeIdx];
        }


        /// <summary>
        /// Gets the resoution index of a given resolution
        /// </summary>
        /// <param name="resolution"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetResolutionIdx(double resolution)
        {
            // A step coarser than every entry keeps index 0 (preview).
            int resIdx = 0;

            // Tolerance of 0.02 mm so a step slightly above a nominal value still matches it, e.g.
            // 0.00626 selects 0.00625.
            double epsilon = 0.00002; // 0.02 mm resultion margin on selected resultions.

            for (int i = 0; i < SupportedResolutionsTable.Length; i++)
            {
                // The last match wins, which is the finest entry the step still fits. For 0.01,
                // entries 0.05 and 0.025 match but 0.0125 matches last, giving index 2.
                if (resolution <= SupportedResolutionsTable[i] + epsilon)
                    resIdx = i;
            }

            return resIdx;
        }


        /// <summary>
        /// Gives ths quality profile for a given quality type and resolution type
        /// </summary>
        /// <param name="qualityType"></param>
        /// <param name="resolutionType"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetQualityProfile(QualityType qualityType, ResolutionType resolutionType)
        {
            int resIdx = Array.IndexOf(ResolutionTypesTable, resolutionType);
            int qualityProfileCount = qualityTable.GetLength(0);

            for (int i = 0; i < qualityProfileCount; i++)
            {
                if (qualityTable[i, resIdx] == qualityType)
                    return i;
            }

            // A quality type absent from that column falls back to profile 0, so a miss cannot be
            // told from a real profile 0.
            return 0;

        }


        /// <summary>
        /// Gives ths quality profile for a given scan settings. Scan settings resolution is taken into consideration,
        /// because it can have arbitrary values.
        /// </summary>
        /// <param name="scanSetting"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetQualityProfile(ScanSetting scanSetting)
        {
            var angularResolution = new AngularResolution(
                Distance.FromMeters(scanSetting.VerticalResolution), 
                Distance.FromMeters(scanSetting.Distance));

            // Uses the vertical resolution at the scan distance, rescaled to the 10 m reference
            // the tables assume.
            AngularResolution reprojectedRes = angularResolution.ReprojectDistance(Distance.FromMeters(10));

            return GetQualityProfile(scanSetting.QualityType, reprojectedRes.DistanceStep.Meters);
        }


        /// <summary>
        /// Gives ths quality profile for a given quality type and resolution type
        /// </summary>
        /// <param name="qualityType"></param>
        /// <param name="resolution"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetQualityProfile(QualityType qualityType, double resolution)
        {
            int idx = GetResolutionIdx(resolution);
            int resTypeIdx = Array.IndexOf(ResolutionTypesTable, ResolutionTypesTable[idx]);

            return GetQualityProfile(qualityType, ResolutionTypesTable[resTypeIdx]);
        }


        /// <summary>
        /// Get a nominal resultion in meters
        /// </summary>
        /// <param name="resolutionType"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetResultion(ResolutionType resolutionType)
        {
            var i = Array.IndexOf(ResolutionTypesTable, resolutionType);
            return SupportedResolutionsTable[i];
        }

    }
}
