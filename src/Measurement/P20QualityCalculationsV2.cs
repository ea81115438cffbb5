/*
 * Answers quality questions by delegating to the static lookup tables of P20QualityCalulations.
 * Every resolution given as a distance is first re-expressed as its step at 10 m, and that step
 * picks a table column. CheckParameters and RecommendQualityType first turn a quality type into a
 * profile row with GetQualityIndex. They then read the row back with GetQualityType. The range
 * scan mode is passed through these calls, but no table lookup uses it.
 */
using System;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement
{
    public class P20QualityCalculationsV2 : IQualityCalulations
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public P20QualityCalculationsV2(ScanParameterValidator validator)
        {
            // Only stored for callers to read through the property; no method of this class
            // consults it.
            Validator = validator;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public QualityType GetQualityType(int qualityIndex, Alrinor.Scanning.Data.ResolutionType resolutionType, RangeScanMode rangeScanMode)
        {
            // The static lookup clamps a profile above the last table row down to that row and
            // ignores rangeScanMode.
            return P20QualityCalulations.GetQualityType(qualityIndex, resolutionType);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public QualityType GetQualityType(int qualityIndex, AngularResolution resolution, RangeScanMode rangeScanMode)
        {
            return P20QualityCalulations.GetQualityType(qualityIndex, resolution);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetQualityIndex(QualityType qualityType, Alrinor.Scanning.Data.ResolutionType resolutionType, RangeScanMode rangeScanMode)
        {
            // Returns the first row whose entry equals qualityType, or 0 when none does, so 0 also
            // stands for not found.
            return P20QualityCalulations.GetQualityProfile(qualityType, resolutionType);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetQualityIndex(QualityType qualityType, double distanceStep, RangeScanMode rangeScanMode)
        {
            // The step picks the finest supported resolution not finer than it, allowing 0.02 mm;
            // for example 0.006 m passes 0.05, 0.025, 0.0125 and 0.00625 but not 0.003125, giving
            // HighRes.
            return P20QualityCalulations.GetQualityProfile(qualityType, distanceStep);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetResolutionIdx(double resolution)
        {
            // Any value coarser than 0.05 m falls back to index 0.
            return P20QualityCalulations.GetResolutionIdx(resolution);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public double GetResolution(Alrinor.Scanning.Data.ResolutionType resolutionType)
        {
            // Returns the nominal step in meters for the type, for example 0.0125 for MedRes.
            return P20QualityCalulations.GetResultion(resolutionType);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetQualityIndex(ScanSetting scanSetting)
        {
            return P20QualityCalulations.GetQualityProfile(scanSetting);
        }

        /// <summary>
        /// Uses the scan's azimuth resolution at its scan distance; rangeScan.QualityType must hold
        /// a value, or reading Value throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetQualityIndex(Alrinor.Scanning.Data.RangeScan rangeScan)
        {
            var angularResolution = new AngularResolution(
                Distance.FromMeters(rangeScan.AzResolution),
                Distance.FromMeters(rangeScan.Distance));

            // Converted to the step at 10 m so it can be compared with SupportedResolutionsTable.
            AngularResolution reprojectedRes = angularResolution.ReprojectDistance(Distance.FromMeters(10));

            return GetQualityIndex(rangeScan.QualityType.Value, reprojectedRes.DistanceStep.Meters, rangeScan.RangeScanMode); 
        
        }
        
        /// <summary>
        /// Returns the shared static array itself, so changing an element changes it for every
        /// caller.
        /// </summary>
        public double[] SupportedResolutionsTable 
        { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            { 
                return P20QualityCalulations.SupportedResolutionsTable;
            }
        
        }


        public ScanParameterValidator Validator 
        { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; 
        }


        /// <summary>
        /// Each listed quality type maps to Speed, and any other value throws, so this method never
        /// returns another mode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RangeScanMode QualityType2RangeScanMode(QualityType qualityType)
        {
            switch (qualityType)
            {
                case QualityType.Acc1_MovMean4:
                case QualityType.Acc2_MovMean4:
                case QualityType.Acc4_MovMean4:
                case QualityType.Acc8_MovMean4:
                case QualityType.Acc16_MovMean4:
                case QualityType.Acc32_MovMean4:
                case QualityType.Acc1_MovMean0:
                case QualityType.Acc2_MovMean0:
                case QualityType.Acc4_MovMean0:
                case QualityType.Acc8_MovMean0:
                case QualityType.Acc16_MovMean0:
                case QualityType.Acc32_MovMean0:
                case QualityType.LaserPointerOff:
                case QualityType.ScanFixAPDVolt:
                case QualityType.Transparent:
                case QualityType.SingleShotFix:
                case QualityType.SingleShotAuto:
                case QualityType.NotDefined:
                case QualityType.CameraCal:
                    return RangeScanMode.Speed;
                default:
                    break;
            }

            throw new ArgumentOutOfRangeException("qualityType");
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckParameters(QualityType qualityProfile, AngularResolution resolution, RangeScanMode rangeScanMode)
        {
            // Reprojected here for the index lookup; GetQualityType is then given this reprojected
            // resolution.
            AngularResolution reprojected = resolution.ReprojectDistance(Distance.FromMeters(10));
            int qualityIndex = GetQualityIndex(qualityProfile, reprojected.DistanceStep.Meters, rangeScanMode);
            // For example, if the step falls in the MedRes column, Acc16_MovMean0 is found in row
            // 2, that cell holds Acc16_MovMean0, and the result is true.
            return GetQualityType(qualityIndex, reprojected, rangeScanMode) != QualityType.NotDefined;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public QualityType RecommendQualityType(QualityType qualityProfile, AngularResolution resolution, RangeScanMode rangeScanMode)
        {
            AngularResolution reprojected = resolution.ReprojectDistance(Distance.FromMeters(10));
            // Example: asking for NotDefined in the DetailRes column finds it first in row 2; the
            // loop then drops to row 1 and recommends Acc2_MovMean0.
            int qualityIndex = GetQualityIndex(qualityProfile, reprojected.DistanceStep.Meters, rangeScanMode);
            // Steps down to lower quality profiles until one is defined for this resolution.
            for (; qualityIndex >= 0; qualityIndex--)
            {
                QualityType qualityType = GetQualityType(qualityIndex, reprojected, rangeScanMode);
                if (qualityType != QualityType.NotDefined)
                {
                    return qualityType;
                }
            }
            // Reached only when every row from the start index down to 0 yields NotDefined.
            return QualityType.NotDefined;
        }
    }
}
