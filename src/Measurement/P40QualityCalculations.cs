/*
 * Maps a scan's quality setting and resolution to a device quality type through four lookup
 * tables, one per range scan mode. Each table has two rows, indexed by a quality index, and seven
 * columns that line up with resolutionTypes and with the descending meter steps in
 * supportedResolutions. Resolutions are reprojected to a 10 m reference distance and matched to a
 * column with a small tolerance. A quality index is found by searching a column for a given type,
 * and the check and recommend methods treat NotDefined cells as unsupported combinations.
 */
using System;
using System.Linq;

namespace Alrinor.Scanning.Measurement
{
    public class P40QualityCalculations : IQualityCalulations
    {
        /// <summary>
        /// Distance in meters to which resolutions are reprojected before being compared with
        /// supportedResolutions, so the table entries are steps at 10 m.
        /// </summary>
        private const double ReferenceDistance = 10d;
        /// <summary>
        /// Absolute slack in meters added to each table entry in GetResolutionIdx, so a step
        /// slightly coarser than an entry still counts as that entry, e.g. 0.00626 matches 0.00625.
        /// </summary>
        private const double ResolutionTolerance = 2e-05;

        /// <summary>
        /// Each quality table is indexed [quality index, resolution index] with 2 rows and 7
        /// columns, where column i matches resolutionTypes[i] and supportedResolutions[i];
        /// NotDefined marks a combination the mode doesn't offer.
        /// </summary>
        private readonly QualityType[,] speedQualityTable;
        private readonly QualityType[,] rangeQualityTable;
        private readonly QualityType[,] longRangeQualityTable;
        private readonly QualityType[,] mediumRangeQualityTable;
        /// <summary>
        /// resolutionTypes and supportedResolutions are parallel arrays ordered from coarsest (0.05
        /// m) to finest (0.00078 m); GetResolutionIdx relies on that descending order.
        /// </summary>
        private readonly Alrinor.Scanning.Data.ResolutionType[] resolutionTypes;
        private readonly double[] supportedResolutions;

        public P40QualityCalculations(ScanParameterValidator scanParameterValidator)
        {
            speedQualityTable = new QualityType[,]
            {
                {
                    QualityType.Acc8_MovMean0, QualityType.Acc2_MovMean0, QualityType.Acc1_MovMean0, QualityType.Acc1_MovMean0,
                    QualityType.Acc1_MovMean0, QualityType.Acc1_MovMean0, QualityType.Acc1_MovMean0
                },
                {
                    QualityType.Acc16_MovMean0, QualityType.Acc8_MovMean0, QualityType.Acc4_MovMean0, QualityType.Acc4_MovMean0,
                    QualityType.Acc4_MovMean0, QualityType.Acc4_MovMean0, QualityType.Acc4_MovMean0
                }
            };
            rangeQualityTable = new QualityType[,]
            {
                {
                    QualityType.Acc8_MovMean0_Range, QualityType.Acc2_MovMean0_Range, QualityType.Acc1_MovMean0_Range, QualityType.Acc1_MovMean0_Range,
                    QualityType.Acc1_MovMean0_Range, QualityType.Acc1_MovMean0_Range, QualityType.Acc1_MovMean0_Range
                },
                {
                    QualityType.Acc16_MovMean0_Range, QualityType.Acc8_MovMean0_Range, QualityType.Acc4_MovMean0_Range, QualityType.Acc4_MovMean0_Range,
                    QualityType.Acc4_MovMean0_Range, QualityType.Acc4_MovMean0_Range, QualityType.Acc2_MovMean0_Range
                }
            };
            longRangeQualityTable = new QualityType[,]
            {
                {
                    QualityType.NotDefined, QualityType.NotDefined, QualityType.NotDefined, QualityType.Acc1_MovMean0_LongRange,
                    QualityType.Acc1_MovMean0_LongRange, QualityType.Acc1_MovMean0_LongRange, QualityType.NotDefined
                },
                {
                    QualityType.NotDefined, QualityType.NotDefined, QualityType.NotDefined, QualityType.Acc2_MovMean0_LongRange,
                    QualityType.Acc2_MovMean0_LongRange, QualityType.NotDefined, QualityType.NotDefined
                }
            };
            mediumRangeQualityTable = new QualityType[,]
            {
                {
                    QualityType.NotDefined, QualityType.NotDefined, QualityType.NotDefined, QualityType.Acc1_MovMean0_MediumRange,
                    QualityType.Acc1_MovMean0_MediumRange, QualityType.Acc1_MovMean0_MediumRange, QualityType.Acc1_MovMean0_MediumRange
                },
                {
                    QualityType.NotDefined, QualityType.NotDefined, QualityType.NotDefined, QualityType.Acc2_MovMean0_MediumRange,
                    QualityType.Acc2_MovMean0_MediumRange, QualityType.Acc2_MovMean0_MediumRange, QualityType.NotDefined
                }
            };
            resolutionTypes = new[]
            {
                Alrinor.Scanning.Data.ResolutionType.PreviewRes,
                Alrinor.Scanning.Data.ResolutionType.LowRes,
                Alrinor.Scanning.Data.ResolutionType.MedRes,
                Alrinor.Scanning.Data.ResolutionType.HighRes,
                Alrinor.Scanning.Data.ResolutionType.HigherRes,
                Alrinor.Scanning.Data.ResolutionType.HighestRes,
                Alrinor.Scanning.Data.ResolutionType.DetailRes
            };
            supportedResolutions = new[] { 0.05, 0.025, 0.0125, 0.00625, 0.003125, 0.00156, 0.00078 };
            Validator = scanParameterValidator;
        }

        public ScanParameterValidator Validator { get; private set; }

        /// <summary>
        /// Returns the same array instance the lookups use, so any element a caller changes alters
        /// resolution matching.
        /// </summary>
        public double[] SupportedResolutionsTable
        {
            get { return supportedResolutions; }
        }

        /// <summary>
        /// A mode other than the four handled here throws ArgumentException.
        /// </summary>
        private QualityType[,] GetQualityTable(RangeScanMode rangeScanMode)
        {
            switch (rangeScanMode)
            {
                case RangeScanMode.Range:
                    return rangeQualityTable;
                case RangeScanMode.Speed:
                    return speedQualityTable;
                case RangeScanMode.LongRange:
                    return longRangeQualityTable;
                case RangeScanMode.MediumRange:
                    return mediumRangeQualityTable;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// A quality index above the last row is clamped to it. A negative index, or a resolution
        /// type missing from resolutionTypes (IndexOf gives -1), throws IndexOutOfRangeException.
        /// </summary>
        public QualityType GetQualityType(int qualityIndex, Alrinor.Scanning.Data.ResolutionType resolutionType, RangeScanMode rangeScanMode)
        {
            int maxIndex = GetQualityTable(rangeScanMode).GetLength(0) - 1;
            if (qualityIndex > maxIndex)
            {
                qualityIndex = maxIndex;
            }
            int resolutionIdx = Array.IndexOf(resolutionTypes, resolutionType);
            return GetQualityTable(rangeScanMode)[qualityIndex, resolutionIdx];
        }

        public QualityType GetQualityType(int qualityIndex, AngularResolution resolution, RangeScanMode rangeScanMode)
        {
            int maxIndex = GetQualityTable(rangeScanMode).GetLength(0) - 1;
            if (qualityIndex > maxIndex)
            {
                qualityIndex = maxIndex;
            }
            // Unlike the ResolutionType overload, the column is matched by distance step through
            // GetResolutionIdx, which never returns -1.
            AngularResolution reprojected = resolution.ReprojectDistance(Distance.FromMeters(ReferenceDistance));
            int resolutionIdx = GetResolutionIdx(reprojected.DistanceStep.Meters);
            return GetQualityTable(rangeScanMode)[qualityIndex, resolutionIdx];
        }

        /// <summary>
        /// There is no clamping here, so qualityProfile must be 0 or 1 or the lookup throws. E.g.
        /// LongRange with a 0.0125 step hits column 2, which is NotDefined in both rows, giving
        /// false; a 0.00625 step hits column 3, giving true.
        /// </summary>
        public bool CheckParameters(int qualityProfile, AngularResolution resolution, RangeScanMode rangeScanMode)
        {
            AngularResolution reprojected = resolution.ReprojectDistance(Distance.FromMeters(ReferenceDistance));
            int resolutionIdx = GetResolutionIdx(reprojected);
            QualityType qualityType = GetQualityTable(rangeScanMode)[qualityProfile, resolutionIdx];
            return qualityType != QualityType.NotDefined;
        }

        /// <summary>
        /// The type is turned into a row by searching its column. A type absent from that column
        /// falls back to the last row, so the result then tells whether that row's cell is defined,
        /// not whether the requested type exists.
        /// </summary>
        public bool CheckParameters(QualityType qualityProfile, AngularResolution resolution, RangeScanMode rangeScanMode)
        {
            AngularResolution reprojected = resolution.ReprojectDistance(Distance.FromMeters(ReferenceDistance));
            int qualityIndex = GetQualityIndex(qualityProfile, reprojected.DistanceStep.Meters, rangeScanMode);
            return GetQualityType(qualityIndex, reprojected, rangeScanMode) != QualityType.NotDefined;
        }

        /// <summary>
        /// Rounds the 10 m step up to the nearest supported entry with no tolerance: 0.004 gives
        /// 0.00625, 0.0005 gives 0.00078, and anything above 0.05 gives 0.05. The reversed walk
        /// goes from finest to coarsest, so First always finds a match once the step is at most
        /// 0.05. The result is built at the reference distance.
        /// </summary>
        public AngularResolution ClosestValidResolution(int qualityProfile, AngularResolution resolution)
        {
            AngularResolution reprojected = resolution.ReprojectDistance(Distance.FromMeters(ReferenceDistance));
            double closest = reprojected.DistanceStep.Meters > supportedResolutions[0]
                ? supportedResolutions[0]
                : supportedResolutions.Reverse().First(r => r >= reprojected.DistanceStep.Meters);
            return new AngularResolution(Distance.FromMeters(closest), Distance.FromMeters(ReferenceDistance));
        }

        public int GetResolutionIdx(AngularResolution resolution)
        {
            AngularResolution reprojected = resolution.ReprojectDistance(Distance.FromMeters(ReferenceDistance));
            return GetResolutionIdx(reprojected.DistanceStep.Meters);
        }

        /// <summary>
        /// Picks the last, i.e. finest, index whose entry plus tolerance is still at least the
        /// step; the array is descending, so every earlier index matches too. E.g. 0.00626 gives 3,
        /// 0.0063 gives 2 since it exceeds 0.00627, 0.0001 gives 6, and a step above 0.05002
        /// matches nothing and stays 0. The input must already be a step at the reference distance.
        /// </summary>
        public int GetResolutionIdx(double resolution)
        {
            int resolutionIdx = 0;
            for (int i = 0; i < SupportedResolutionsTable.Length; i++)
            {
                if (resolution <= SupportedResolutionsTable[i] + ResolutionTolerance)
                {
                    resolutionIdx = i;
                }
            }
            return resolutionIdx;
        }

        /// <summary>
        /// Returns the first row whose cell in that column equals qualityType, or the last row when
        /// none does. E.g. in the Speed table at HighRes, Acc1_MovMean0 gives 0, Acc4_MovMean0
        /// gives 1, and Acc16_MovMean0 also gives 1 through the fallback. An unknown resolution
        /// type makes the column -1 and throws.
        /// </summary>
        public int GetQualityIndex(QualityType qualityType, Alrinor.Scanning.Data.ResolutionType resolutionType, RangeScanMode rangeScanMode)
        {
            int resolutionIdx = Array.IndexOf(resolutionTypes, resolutionType);
            for (int i = 0; i < GetQualityTable(rangeScanMode).GetLength(0); i++)
            {
                if (GetQualityTable(rangeScanMode)[i, resolutionIdx] == qualityType)
                {
                    return i;
                }
            }
            return GetQualityTable(rangeScanMode).GetLength(0) - 1;
        }

        /// <summary>
        /// resolution is a step in meters at the reference distance; it is not reprojected here.
        /// </summary>
        public int GetQualityIndex(QualityType qualityType, double resolution, RangeScanMode rangeScanMode)
        {
            int resolutionIdx = GetResolutionIdx(resolution);
            return GetQualityIndex(qualityType, resolutionTypes[resolutionIdx], rangeScanMode);
        }

        /// <summary>
        /// Uses the vertical resolution as the step at the scan's own distance before reprojecting
        /// to 10 m.
        /// </summary>
        public int GetQualityIndex(ScanSetting scanSetting)
        {
            var resolution = new AngularResolution(Distance.FromMeters(scanSetting.VerticalResolution), Distance.FromMeters(scanSetting.Distance));
            AngularResolution reprojected = resolution.ReprojectDistance(Distance.FromMeters(ReferenceDistance));
            return GetQualityIndex(scanSetting.QualityType, reprojected.DistanceStep.Meters, scanSetting.RangeScanMode);
        }

        /// <summary>
        /// Uses AzResolution as the step at the scan's distance, unlike the ScanSetting overload,
        /// which uses the vertical resolution.
        /// </summary>
        public int GetQualityIndex(Alrinor.Scanning.Data.RangeScan rangeScan)
        {
            var resolution = new AngularResolution(Distance.FromMeters(rangeScan.AzResolution), Distance.FromMeters(rangeScan.Distance));
            AngularResolution reprojected = resolution.ReprojectDistance(Distance.FromMeters(ReferenceDistance));
            return GetQualityIndex(rangeScan.QualityType.Value, reprojected.DistanceStep.Meters, rangeScan.RangeScanMode);
        }

        /// <summary>
        /// Looks up the meter step by position in the parallel arrays; a type missing from
        /// resolutionTypes throws IndexOutOfRangeException.
        /// </summary>
        public double GetResolution(Alrinor.Scanning.Data.ResolutionType resolutionType)
        {
            return SupportedResolutionsTable[Array.IndexOf(resolutionTypes, resolutionType)];
        }

        /// <summary>
        /// Starts at the requested type's row, or at the last row if the type is absent from the
        /// column, and walks toward row 0, so it only ever steps down. E.g. LongRange at 0.00156 m:
        /// Acc2_MovMean0_LongRange isn't in column 5, so the walk starts at row 1, finds
        /// NotDefined, and returns Acc1_MovMean0_LongRange from row 0. Columns 0 to 2 of LongRange
        /// yield NotDefined.
        /// </summary>
        public QualityType RecommendQualityType(QualityType qualityProfile, AngularResolution resolution, RangeScanMode rangeScanMode)
        {
            AngularResolution reprojected = resolution.ReprojectDistance(Distance.FromMeters(ReferenceDistance));
            int qualityIndex = GetQualityIndex(qualityProfile, reprojected.DistanceStep.Meters, rangeScanMode);
            for (; qualityIndex >= 0; qualityIndex--)
            {
                QualityType qualityType = GetQualityType(qualityIndex, reprojected, rangeScanMode);
                if (qualityType != QualityType.NotDefined)
                {
                    return qualityType;
                }
            }
            return QualityType.NotDefined;
        }

        /// <summary>
        /// Maps by the type's suffix: _Range, _LongRange and _MediumRange types go to their modes,
        /// while plain and special types, NotDefined included, go to Speed. It also covers types no
        /// table here holds, such as the MovMean4 and Acc32 ones; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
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
                case QualityType.Acc1_MovMean0_Tgt2:
                    return RangeScanMode.Speed;
                case QualityType.Acc1_MovMean0_Range:
                case QualityType.Acc2_MovMean0_Range:
                case QualityType.Acc4_MovMean0_Range:
                case QualityType.Acc8_MovMean0_Range:
                case QualityType.Acc16_MovMean0_Range:
                case QualityType.Acc32_MovMean0_Range:
                    return RangeScanMode.Range;
                case QualityType.Acc1_MovMean0_LongRange:
                case QualityType.Acc2_MovMean0_LongRange:
                case QualityType.Acc4_MovMean0_LongRange:
                case QualityType.Acc8_MovMean0_LongRange:
                case QualityType.Acc16_MovMean0_LongRange:
                case QualityType.Acc32_MovMean0_LongRange:
                    return RangeScanMode.LongRange;
                case QualityType.Acc1_MovMean0_MediumRange:
                case QualityType.Acc2_MovMean0_MediumRange:
                case QualityType.Acc4_MovMean0_MediumRange:
                case QualityType.Acc8_MovMean0_MediumRange:
                case QualityType.Acc16_MovMean0_MediumRange:
                case QualityType.Acc32_MovMean0_MediumRange:
                    return RangeScanMode.MediumRange;
                default:
                    throw new ArgumentOutOfRangeException("qualityType");
            }
        }
    }
}
