/*
 * Checks range and image scan parameters against speed limits taken from the scanner type's
 * feature table, and adjusts parameters until they pass. Each private Validate overload adds
 * problem flags to a ValidationStatus passed by ref through Set, so one status can carry several
 * problems at once. ValidateActivity and ValidateScanParameters build such a status from an
 * activity or a stored scan setting. GetValidTargetScanParameters and GetValidRangeScanParameters
 * loop over validate-then-adjust steps a bounded number of times. Elevation speed comes from
 * sampling rate times vertical step per full turn, and azimuth speed from horizontal step times
 * that elevation speed.
 */
using System;
using System.Diagnostics;
using System.Linq;

using Alrinor.Scanning.Data;
using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning.Measurement
{
    public class ScanParameterValidator
    {
        private static readonly TraceSource Log = new TraceSource("VALIDATOR");
        /// <summary>
        /// One arcminute; a window narrower than this in azimuth or in elevation is flagged
        /// WindowTooSmall.
        /// </summary>
        private static readonly Angle MinWindowDistance = Angle.FromDegreeMinSec(0, 1, 0);

        /// <summary>
        /// Kept so GetValidRangeScanParameters can reinitialise a range scan's quality calculations
        /// for this scanner.
        /// </summary>
        private readonly ScannerType m_scannerType;

        public ScanParameterValidator(ScannerType scannerType)
        {
            m_scannerType = scannerType;
            // The three speed limits are read once here and held in the properties below for every
            // later check.
            IFeatureTable featureTable = FeatureTableHelper.Get(scannerType);
            MinAzmuthSpeedInMradSec = featureTable.MinAzimuthSpeedInMradPerSec;
            MinElevationSpeedInHz = featureTable.MinElevationSpeedInHz;
            MaxAzmuthSpeedInMradSec = featureTable.MaxAzmuthSpeedInMradSec;
        }

        private double MaxAzmuthSpeedInMradSec { get; set; }

        private double MinAzmuthSpeedInMradSec { get; set; }

        private double MinElevationSpeedInHz { get; set; }

        /// <summary>
        ///  Get valid el/az resolution by increasing down the given value
        /// </summary>
        /// <param name="rangeScanMode"></param>
        /// <param name="centerElevation"></param>
        /// <param name="azAngularResolution"></param>
        /// <param name="elAngularResolution"></param>
        /// <param name="qualityType"></param>
        /// <param name="trace"></param>
        public void GetValidTargetScanParameters(RangeScanMode rangeScanMode, double centerElevation, ref AngularResolution azAngularResolution, ref AngularResolution elAngularResolution, ref QualityType qualityType, bool trace = true)
        {
            // Quality type at which accumulation is no longer reduced: Acc2_MovMean0_LongRange for
            // long range, ScanFixAPDVolt otherwise; reaching it switches the loop to changing
            // resolutions instead.
            var fixedQuality = rangeScanMode == RangeScanMode.LongRange
                ? QualityType.Acc2_MovMean0_LongRange
                : QualityType.ScanFixAPDVolt;
            // The azimuth step is divided by the cosine of the centre elevation before any check;
            // see ApplyCorrectionForAzResolution.
            azAngularResolution = ApplyCorrectionForAzResolution(centerElevation, azAngularResolution);

            // I want to prioritize the scan resolution rather than quality
            ValidationStatus validation = ValidationStatus.Valid;
            // At most 21 passes; each pass resets the status, validates, then adjusts. A pass that
            // changes nothing repeats unchanged until the limit, after which the method throws
            // below.
            for (var i = 0; i <= 20; ++i)
            {
                validation = ValidationStatus.Valid;
                Validate(azAngularResolution, elAngularResolution, qualityType, rangeScanMode, ref validation);

                if (trace)
                {
                    Log.TraceInformation("TargetScanParameters Validation Result = {0}", validation);
                }

                // if it is valid, return valid!
                if (validation.HasFlag(ValidationStatus.Valid))
                {
                    break;
                }

                // if both the scan mode is wrong, give up!
                if (validation.HasFlag(ValidationStatus.InconsistentScanMode))
                {
                    throw new Exception("ScanMode inconsistent with QualityType");
                }

                // if QualityType is not the fastest, then change the quality type (decreasing number of accumulation)
                if (qualityType != fixedQuality && !IsSingleAccumulation(qualityType))
                {
                    if (validation.HasFlag(ValidationStatus.ElSpeedTooLow) ||
                        validation.HasFlag(ValidationStatus.AzSpeedTooLow))
                    {
                        qualityType = GetIntenseQualityType(qualityType);
                    }
                }
                else
                {
                    // if QualityType is the fastest, the fix both AzSpeed and ElSpeed

                    // fix ElSpeed first
                    if (validation.HasFlag(ValidationStatus.ElSpeedTooLow))
                    {
                        var qualityLimit = GetMinElAngularResolution(qualityType, rangeScanMode);
                        elAngularResolution = qualityLimit.ReprojectDistance(elAngularResolution.Distance);
                    }

                    // fix AzSpeed next
                    if (validation.HasFlag(ValidationStatus.AzSpeedTooLow))
                    {
                        var qualityLimit = GetMinAzAngularResolution(qualityType, rangeScanMode,
                            elAngularResolution.AngleStep.Radian);
                        azAngularResolution = qualityLimit.ReprojectDistance(azAngularResolution.Distance);
                    }
                }

                // Fix AzSpeed
                if (validation.HasFlag(ValidationStatus.AzSpeedTooHigh))
                {
                    var qualityLimit = GetMaxAzAngularResolution(qualityType, rangeScanMode,
                        elAngularResolution.AngleStep.Radian);
                    azAngularResolution = qualityLimit.ReprojectDistance(azAngularResolution.Distance);
                }
            }

            // Leaving the loop without Valid is logged as an error and raised as an exception.
            if (!validation.HasFlag(ValidationStatus.Valid))
            {
                Log.TraceEvent(TraceEventType.Error, 0, "GetValidTargetScanParameters Failed: {0}", validation);
                throw new Exception(string.Format("GetValidTargetScanParameters Failed: {0}", validation));
            }
        }
        
        /// <summary>
        /// Adjusts the parameters of the range scan until they are valid.
        /// </summary>
        /// <param name="rangeScan"></param>
        /// <returns></returns>
        public bool GetValidRangeScanParameters(RangeScan rangeScan, bool useAtObjectResolutionsTable = true)
        {
            // Up to 10 validate-and-adjust tries; the method returns false if none gives a valid
            // result.
            int numberOfTries = 0;
            bool returnValue = false;
            Log.TraceEvent(TraceEventType.Information, 0, "ValidateParameters...");
            do
            {
                numberOfTries++;
                var result = ValidateActivity(rangeScan);
                Log.TraceEvent(TraceEventType.Information, 0, string.Format("ScanParameters Validation Result = {0}", result));
                if (result.HasFlag(ValidationStatus.Valid))
                {
                    returnValue = true;
                }
                else
                {
                    // just to be sure that all calculation are fresh
                    rangeScan.InitQualityCalculations(m_scannerType);

                    // Only one adjustment is made per try, in this priority: low speeds, azimuth
                    // count, elevation count, then window size.
                    if (result.HasFlag(ValidationStatus.AzSpeedTooLow) ||
                        result.HasFlag(ValidationStatus.ElSpeedTooLow))
                    {
                        rangeScan.IncreaseAngularSpeed(useAtObjectResolutionsTable);
                    }
                    else if (result.HasFlag(ValidationStatus.NumAzTooBig))
                    {
                        rangeScan.GetMaxValidResolution(rangeScan.NumAz);
                    }
                    else if (result.HasFlag(ValidationStatus.NumElTooBig))
                    {
                        rangeScan.GetMaxValidResolution(rangeScan.NumEl);
                    }
                    else if (result.HasFlag(ValidationStatus.WindowTooSmall))
                    {
                        rangeScan.DecreaseResolution(useAtObjectResolutionsTable);
                    }
                    else
                    {
                        // A status with none of these four flags has no adjustment, so the counter
                        // is pushed past the limit to end the loop and return false.
                        numberOfTries = 11;
                    }
                }
            } while (returnValue == false && numberOfTries < 10);

            return returnValue;
        }

        public ValidationStatus ValidateScanParameters(
            ScanParameter scanParameter,
            ScanSettingType? scanSettingType = null)
        {
            // Without an explicit setting type, the parameter's active scan setting is checked.
            ScanSettingType type = scanSettingType ?? scanParameter.ActiveScanSetting;
            ScanSetting scanSetting = scanParameter.GetScanSetting(type);
            HxWindow window = scanParameter.GetWindow(0d);
            ValidationStatus status = ValidationStatus.Valid;
            Validate(window, ref status);

            // A distance of zero or less flags UndefinedDistance and skips the line-count and
            // speed checks, which all need a distance.
            if (scanSetting.Distance <= 0.0)
            {
                status = status.Set(ValidationStatus.UndefinedDistance);
            }
            else
            {
                // Line counts come from distance, metric resolution and the window's angular span.
                int elCount = RangeScan.GetLineCount(scanSetting.Distance, scanSetting.VerticalResolution, window.DeltaEl);
                int azCount = RangeScan.GetLineCount(scanSetting.Distance, scanSetting.HorizontalResolution, window.DeltaAz);

                Validate(azCount, elCount, ref status);
                Validate(
                    scanSetting.HorizontalResolution,
                    scanSetting.VerticalResolution,
                    scanSetting.Distance,
                    scanSetting.QualityType,
                    scanSetting.RangeScanMode,
                    ref status);
            }
            return status;
        }
        /// <summary>
        /// A null activity gives ActivityNull; image scans only get the window check, and any other
        /// activity type passes as Valid.
        /// </summary>
        public ValidationStatus ValidateActivity(Activity activity)
        {
            if (activity == null)
            {
                return ValidationStatus.ActivityNull;
            }

            if (Log.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                Log.TraceEvent(TraceEventType.Verbose, 0, "Validating Activity Parameters");
            }

            if (activity is RangeScan)
            {
                return Validate(activity as RangeScan);
            }
            else if (activity is ImageScan)
            {
                var imageScan = activity as ImageScan;
                var validationResult = ValidationStatus.Valid;
                Validate(imageScan.Window, ref validationResult);
                return validationResult;
            }
            else if (activity is ImageScanExtCam)
            {
                var imageScanExtCam = activity as ImageScanExtCam;
                var validationResult = ValidationStatus.Valid;
                Validate(imageScanExtCam.Window, ref validationResult);
                return validationResult;
            }
            // Validates other activities here
            else
            {
                return ValidationStatus.Valid;
            }
        }

        private ValidationStatus Validate(RangeScan activity)
        {
            var validationResult = ValidationStatus.Valid;
            // Unlike ValidateScanParameters, a negative distance still runs the count and speed
            // checks, and a distance of exactly zero is not flagged here.
            if (activity.Distance < 0)
            {
                // No classic validation possible. Just check window distance
                validationResult = validationResult.Set(ValidationStatus.UndefinedDistance);
            }
            Validate(activity.Window, ref validationResult);
            Validate(activity.NumAz, activity.NumEl, ref validationResult);
            Validate(
                activity.AzResolution,
                activity.ElResolution,
                activity.Distance,
                activity.QualityType,
                activity.RangeScanMode,
                ref validationResult);
            return validationResult;
        }

        /// <summary>
        /// Fewer than 2 lines in either direction flags WindowTooSmall and skips the upper limits:
        /// elevation allows up to 65535 lines, azimuth up to 655350.
        /// </summary>
        private static void Validate(int numAz, int numEl, ref ValidationStatus result)
        {
            if (numAz < 2 || numEl < 2)
            {
                result = result.Set(ValidationStatus.WindowTooSmall);
                return;
            }

            if (numEl > ushort.MaxValue)
            {
                result = result.Set(ValidationStatus.NumElTooBig);
            }
            if (numAz > ushort.MaxValue * 10)
            {
                result = result.Set(ValidationStatus.NumAzTooBig);
            }
        }

        private void Validate(
            double horizontalRes,
            double verticalRes,
            double distance,
            QualityType? qualityType,
            RangeScanMode selectedScanMode,
            ref ValidationStatus result)
        {
            // For qualities reported as unselected, no speed check is made and the status is left
            // unchanged.
            if (!IsQualitySelected(qualityType))
            {
                return;
            }

            // Metric resolutions are turned into angular ones using the scan distance.
            var azRes = new AngularResolution(Distance.FromMeters(horizontalRes), Distance.FromMeters(distance));
            var elRes = new AngularResolution(Distance.FromMeters(verticalRes), Distance.FromMeters(distance));
            Validate(azRes, elRes, qualityType, selectedScanMode, ref result);
        }

        /// <summary>
        /// A null quality counts as selected, so the following check flags it as
        /// UndefinedQualityType; NotDefined is in the list below, so on this path it is skipped
        /// instead of flagged.
        /// </summary>
        private static bool IsQualitySelected(QualityType? qualityType)
        {
            if (!qualityType.HasValue)
            {
                return true;
            }
            // if bad quality is selected, do nothing else evaluate speeds
            switch (qualityType.Value)
            {
                case QualityType.LaserPointerOff:
                case QualityType.ScanFixAPDVolt:
                case QualityType.Transparent:
                case QualityType.SingleShotFix:
                case QualityType.SingleShotAuto:
                case QualityType.NotDefined:
                case QualityType.CameraCal:
                case QualityType.Acc1_MovMean0_Tgt2:
                    return false;
            }
            return true;
        }

        private void Validate(
            AngularResolution azAngularResolution,
            AngularResolution elAngularResolution,
            QualityType? qualityType,
            RangeScanMode scanMode,
            ref ValidationStatus result)
        {
            if (!qualityType.HasValue || qualityType == QualityType.NotDefined)
            {
                result = result.Set(ValidationStatus.UndefinedQualityType);
                return;
            }

            var q = qualityType.Value;

            // A mismatch is flagged but the speed checks still run, so several flags can be set
            // together.
            if (!IsScanModeOfQuality(q, scanMode))
            {
                result = result.Set(ValidationStatus.InconsistentScanMode);
            }

            // Speed limits are exclusive: a speed equal to a limit passes. Only one of
            // AzSpeedTooLow and AzSpeedTooHigh can be set.
            var elSpeedInHz = CalculateElevationSpeedInHz(elAngularResolution, q, scanMode);
            if (elSpeedInHz < this.MinElevationSpeedInHz)
            {
                result = result.Set(ValidationStatus.ElSpeedTooLow);
            }

            var azSpeedInMradSec = CalculateAzimuthSpeedInMradSec(azAngularResolution, elAngularResolution, q, scanMode);
            if (azSpeedInMradSec < MinAzmuthSpeedInMradSec)
            {
                result = result.Set(ValidationStatus.AzSpeedTooLow);
            }
            else if (azSpeedInMradSec > MaxAzmuthSpeedInMradSec)
            {
                result = result.Set(ValidationStatus.AzSpeedTooHigh);
            }
        }

        private static void Validate(HxWindow window, ref ValidationStatus result)
        {
            // Both spans are converted from radians so they can be compared with the one-arcminute
            // minimum.
            if (Angle.FromRadian(window.DeltaAz) < MinWindowDistance ||
                Angle.FromRadian(window.DeltaEl) < MinWindowDistance)
            {
                Log.TraceEvent(TraceEventType.Verbose, 0, "Window is too small to give a proper estimation");
                result = result.Set(ValidationStatus.WindowTooSmall);
            }
        }

        /// <summary>
        /// These Acc1 types cannot drop accumulation any further, so GetValidTargetScanParameters
        /// adjusts resolutions instead.
        /// </summary>
        private static bool IsSingleAccumulation(QualityType qualityType)
        {
            return qualityType == QualityType.Acc1_MovMean0 ||
                   qualityType == QualityType.Acc1_MovMean0_Range ||
                   qualityType == QualityType.Acc1_MovMean0_MediumRange ||
                   qualityType == QualityType.Acc1_MovMean0_LongRange;
        }

        private bool IsScanModeOfQuality(QualityType qualityType, RangeScanMode scanMode)
        {
            return ScanParameterHelper.GetRangeScanMode(qualityType) == scanMode;
        }

        /// <summary>
        /// Divides the azimuth step by the absolute cosine of the elevation in radians, with the
        /// cosine floored at 0.001 and the result capped at pi/4 rad. Example: 1 mrad at elevation
        /// pi/3 (cosine 0.5) becomes 2 mrad; the original distance is then reapplied.
        /// </summary>
        private AngularResolution ApplyCorrectionForAzResolution(double elevation, AngularResolution azResolution)
        {
            var cosElevation = Math.Max(Math.Abs(Math.Cos(elevation)), 0.001);
            var resolutionRad = Math.Min(azResolution.AngleStep.Radian / cosElevation, Math.PI / 4);
            var orgResolution = new AngularResolution(Angle.FromRadian(resolutionRad));
            return orgResolution.ReprojectDistance(azResolution.Distance);
        }
        
        /// <summary>
        /// Solves the azimuth speed formula for the horizontal step: speed = step × rate × el /
        /// (2π) × 1000, so step = MinAz × 2π / (rate × 1000 × el). The 1.001 factor puts the step
        /// just above the limit.
        /// </summary>
        private AngularResolution GetMinAzAngularResolution(QualityType qualityType, RangeScanMode rangeScanMode, double el)
        {
            double rate = ScanParameterHelper.GetSamplingRate(qualityType, rangeScanMode);
            double onSec = MinAzmuthSpeedInMradSec * 2.0 * Math.PI / (rate * 1000.0 * el);
            return new AngularResolution(Angle.FromRadian(onSec * 1.001));
        }

        /// <summary>
        /// The same inversion for the maximum speed, scaled by 0.95 so the result lands 5% below
        /// the limit.
        /// </summary>
        private AngularResolution GetMaxAzAngularResolution(QualityType qualityType, RangeScanMode rangeScanMode, double el)
        {
            double rate = ScanParameterHelper.GetSamplingRate(qualityType, rangeScanMode);
            double onSec = MaxAzmuthSpeedInMradSec * 2.0 * Math.PI / (rate * 1000.0 * el);
            return new AngularResolution(Angle.FromRadian(onSec * 0.95));
        }

        /// <summary>
        /// Inverse of CalculateElevationSpeedInHz: step = minimum Hz × 2π / rate, raised by 0.1% to
        /// clear the limit. Example: 1 Hz at 100000 Hz gives about 62.8 µrad.
        /// </summary>
        private AngularResolution GetMinElAngularResolution(QualityType qualityType, RangeScanMode rangeScanMode)
        {
            double rate = ScanParameterHelper.GetSamplingRate(qualityType, rangeScanMode);
            double radSec = MinElevationSpeedInHz * 2.0 * Math.PI / rate;
            return new AngularResolution(Angle.FromRadian(radSec * 1.001));
        }

        /// <summary>
        /// Calculate Elevation speed in Hz
        /// </summary>
        /// <param name="verticalResolution"></param>
        /// <param name="qualityType"></param>
        /// <param name="rangeScanMode"></param>
        /// <returns>Elevation speed (Hz)</returns>
        public double CalculateElevationSpeedInHz(AngularResolution verticalResolution,
            QualityType qualityType, RangeScanMode rangeScanMode)
        {
            // The elevation speed is points per second times radians per point, divided by one
            // full turn. Example: a 0.001 rad step at 100000 Hz gives 100 rad/s, about 15.9 Hz.
            var verticalAngleStepInRad = verticalResolution.AngleStep.Radian;

            var samplingRateInHz =  ScanParameterHelper.GetSamplingRate(qualityType, rangeScanMode);
            var elevationSpeedInHz = samplingRateInHz * verticalAngleStepInRad / (2.0 * Math.PI);

            return elevationSpeedInHz;
        }
       
        /// <summary>
        /// Calculate Azimuth speed in mrad/sec
        /// </summary>
        /// <param name="horizontalResolution"></param>
        /// <param name="verticalResolution"></param>
        /// <param name="qualityType"></param>
        /// <param name="rangeScanMode"></param>
        /// <returns>Azimuth speed (mrad per second)</returns>
        public double CalculateAzimuthSpeedInMradSec(AngularResolution horizontalResolution,
            AngularResolution verticalResolution, QualityType qualityType, RangeScanMode rangeScanMode,
            double maxElevationSpeedInHz = 50.0)
        {
            var horizontalAngleStepInRad = horizontalResolution.AngleStep.Radian;

            var elevationSpeedInHz = CalculateElevationSpeedInHz(verticalResolution, qualityType, rangeScanMode);

            // Elevation speed above the given maximum (default 50 Hz) is clipped before it is
            // used.
            if (elevationSpeedInHz > maxElevationSpeedInHz)
                elevationSpeedInHz = maxElevationSpeedInHz;

            // Example: a 0.001 rad horizontal step at 15.9 Hz elevation speed gives about 15.9
            // mrad/s.
            return  (horizontalAngleStepInRad * elevationSpeedInHz) * 1000.0;
        }

        /// <summary>
        /// Steps one accumulation level down within the same range family, such as Acc32 to Acc16;
        /// Acc1 types and any other value throw InvalidEnumArgumentException.
        /// </summary>
        private static QualityType GetIntenseQualityType(QualityType qualityType)
        {
            switch (qualityType)
            {
                case QualityType.Acc2_MovMean0:
                    return QualityType.Acc1_MovMean0;
                case QualityType.Acc4_MovMean0:
                    return QualityType.Acc2_MovMean0;
                case QualityType.Acc8_MovMean0:
                    return QualityType.Acc4_MovMean0;
                case QualityType.Acc16_MovMean0:
                    return QualityType.Acc8_MovMean0;
                case QualityType.Acc32_MovMean0:
                    return QualityType.Acc16_MovMean0;
                case QualityType.Acc2_MovMean0_Range:
                    return QualityType.Acc1_MovMean0_Range;
                case QualityType.Acc4_MovMean0_Range:
                    return QualityType.Acc2_MovMean0_Range;
                case QualityType.Acc8_MovMean0_Range:
                    return QualityType.Acc4_MovMean0_Range;
                case QualityType.Acc16_MovMean0_Range:
                    return QualityType.Acc8_MovMean0_Range;
                case QualityType.Acc32_MovMean0_Range:
                    return QualityType.Acc16_MovMean0_Range;

                case QualityType.Acc2_MovMean0_MediumRange:
                    return QualityType.Acc1_MovMean0_MediumRange;

                case QualityType.Acc4_MovMean0_MediumRange:
                    return QualityType.Acc2_MovMean0_MediumRange;
                case QualityType.Acc8_MovMean0_MediumRange:
                    return QualityType.Acc4_MovMean0_MediumRange;
                case QualityType.Acc16_MovMean0_MediumRange:
                    return QualityType.Acc8_MovMean0_MediumRange;
                case QualityType.Acc32_MovMean0_MediumRange:
                    return QualityType.Acc16_MovMean0_MediumRange;
                case QualityType.Acc2_MovMean0_LongRange:
                    return QualityType.Acc1_MovMean0_LongRange;
                case QualityType.Acc4_MovMean0_LongRange:
                    return QualityType.Acc2_MovMean0_LongRange;
                case QualityType.Acc8_MovMean0_LongRange:
                    return QualityType.Acc4_MovMean0_LongRange;
                case QualityType.Acc16_MovMean0_LongRange:
                    return QualityType.Acc8_MovMean0_LongRange;
                case QualityType.Acc32_MovMean0_LongRange:
                    return QualityType.Acc16_MovMean0_LongRange;
                default:
                    throw new System.ComponentModel.InvalidEnumArgumentException("Qualitytype");
            }
        }

    }
}
