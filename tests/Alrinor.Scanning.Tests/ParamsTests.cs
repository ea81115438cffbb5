/*
 * Exercises the scan parameter model and the P40 and P20 quality tables. It covers ScanParameter
 * with its three ScanSettings, change notification, value equality and cloning, activity creation,
 * and the reverse mapping from an ActivityGroup. It also covers window widening,
 * ScanParameterValidator flags and its adjust-until-valid methods, RangeScan resolution stepping,
 * range-mode limits, and environmental scaling of target centres. CustomParameter makes a
 * parameter whose custom field of view is active, and Scan makes a RangeScan with a square window
 * centred at azimuth 1.0 and equal horizontal and vertical steps. The validator tests build the
 * validator for ScanStationP40, so their expected flags and steps come from those tables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Alrinor.Scanning;
using Alrinor.Scanning.Control;
using Alrinor.Scanning.Data;
using Alrinor.Scanning.Measurement;
using Alrinor.Scanning.Stubs;
using Xunit;

namespace Alrinor.Scanning.Tests
{
    public class ParamsTests
    {
        private static ScanParameter CustomParameter(double left, double right, double top, double bottom)
        {
            var sp = new ScanParameter();
            sp.SetCustomFieldOfView(left, right, top, bottom);
            // The custom window is set first, and then the custom setting is made the active one.
            sp.ActiveScanSetting = ScanSettingType.Custom;
            return sp;
        }

        private static RangeScan Scan(double deltaRad, double resolution, QualityType? quality, RangeScanMode mode = RangeScanMode.Speed, double distance = 10)
        {
            // The resolution is passed as both step sizes at the given distance, so 0.01 at 10 m
            // is an angular step of atan(0.001).
            var rs = new RangeScan(new HxWindow(1.0, 0.0, deltaRad, deltaRad), FieldOfViewType.Custom, ResolutionType.Custom, mode, distance, resolution, resolution);
            rs.QualityType = quality;
            return rs;
        }

        // Field of view, windows, change notification, equality and clone.
        [Fact]
        public void ScanParameter_WindowsNotificationEqualityAndClone()
        {
            var sp = new ScanParameter();
            var names = new List<string>();
            sp.PropertyChanged += (s, e) => names.Add(e.PropertyName);

            // With the default field of view the argument becomes the left edge of a full circle,
            // and the elevation span is the whole range between the limits.
            HxWindow all = sp.GetWindow(1.0);
            Assert.Equal(1.0, all.Left, 9);
            Assert.Equal(2 * Math.PI, all.DeltaAz, 9);
            Assert.Equal(ScanParameter.TopLimit - ScanParameter.BottomLimit, all.DeltaEl, 9);

            sp.SetCustomFieldOfView(0.5, 1.5, 0.4, -0.2);
            // Once the view is custom, GetWindow ignores its argument: left stays 0.5, the width
            // is 1.5 - 0.5 = 1.0 and the height is 0.4 - (-0.2) = 0.6.
            HxWindow custom = sp.GetWindow(3.0);
            Assert.Equal(FieldOfViewType.Custom, sp.FieldOfViewType);
            Assert.Equal(0.5, custom.Left, 9);
            Assert.Equal(1.0, custom.DeltaAz, 9);
            Assert.Equal(0.6, custom.DeltaEl, 9);
            // Equal left and right mean a full circle, not an empty window.
            sp.SetCustomFieldOfView(1.0, 1.0, 0.4, -0.2);
            Assert.Equal(2 * Math.PI, sp.GetWindow().DeltaAz, 9);

            // Negative azimuths are wrapped into [0, 2π) and no notification is raised.
            names.Clear();
            sp.SetCustomWindow(new HxWindow(0.0, 0.0, 0.2, 0.1));
            // A centre of 0 and a width of 0.2 give a left edge of -0.1, wrapped to 2π - 0.1, and
            // a right edge of 0.1.
            Assert.Equal(2 * Math.PI - 0.1, sp.CustomLeft, 6);
            Assert.Equal(0.1, sp.CustomRight, 6);
            Assert.Empty(names);

            sp.StandardScanSetting.QualityType = QualityType.Acc4_MovMean0;
            sp.CustomLeft = 0.2;
            // A change of 1e-6 raises no second CustomLeft notification.
            sp.CustomLeft = 0.2 + 1e-6;
            sp.ActiveScanSetting = ScanSettingType.Custom;
            sp.TaskType = TaskType.RangeAndImaging;
            // Setting TaskType on the parameter raises CustomScanSetting and StandardScanSetting
            // before TaskType itself, and the detail setting keeps RangeScan.
            Assert.Equal(new[] { "StandardScanSetting", ScanParameter.CustomLeftPropertyName, ScanParameter.ActiveScanSettingPropertyName, "CustomScanSetting", "StandardScanSetting", "TaskType" }, names);
            Assert.Equal(TaskType.RangeAndImaging, sp.StandardScanSetting.TaskType);
            Assert.Equal(TaskType.RangeScan, sp.DetailScanSetting.TaskType);

            // The clone compares equal with == and has the same hash; editing its detail setting
            // leaves the original at 10, so the settings are not shared.
            ScanParameter clone = sp.CloneT();
            Assert.True(clone == sp);
            Assert.Equal(sp.GetHashCode(), clone.GetHashCode());
            clone.DetailScanSetting.Distance = 20;
            Assert.False(clone == sp);
            Assert.Equal(10.0, sp.DetailScanSetting.Distance);
            // 7 is not a ScanSettingType value.
            Assert.Throws<InvalidEnumArgumentException>(() => sp.GetScanSetting((ScanSettingType)7));
        }

        // The three scan settings and their own rules.
        [Fact]
        public void ScanSetting_ClampChangeAndCloneT()
        {
            var setting = new ScanSetting();
            int changes = 0;
            setting.SettingsChanged += () => changes++;

            setting.Distance = 0.1;
            // A distance of 0.1 is raised to the 0.4 minimum.
            Assert.Equal(0.4, setting.Distance);
            setting.HorizontalResolution = 0;
            // A resolution of zero falls back to DefaultResolution.
            Assert.Equal(ScanSetting.DefaultResolution, setting.HorizontalResolution);
            setting.SetResolution(0.02);
            // A 0.02 m step at 10 m reads as 20 mm.
            Assert.Equal(20.0, setting.ResolutionInMmAt10Metters, 9);
            // The three edits above raise SettingsChanged four times in total, while Change on the
            // next line raises none.
            Assert.Equal(4, changes);
            setting.Change(20, 0.01, 0.01, ResolutionType.Custom, QualityType.Acc2_MovMean0, ResolutionReferenceDistance.Object, RangeScanMode.Range, false);
            Assert.Equal(4, changes);

            setting.TaskType = TaskType.DoubleScanAndImaging;
            ScanSetting copy = setting.CloneT();
            Assert.True(copy == setting);
            // DoubleScanAndImaging needs SensorReady, EDMReady and CameraReady; TaskType.Empty has
            // no mapping, and reading the property throws.
            Assert.Equal(ScanControlState.SensorReady | ScanControlState.EDMReady | ScanControlState.CameraReady, copy.NeededScanControlState);
            copy.TaskType = TaskType.Empty;
            Assert.False(copy == setting);
            Assert.Throws<InvalidEnumArgumentException>(() => copy.NeededScanControlState);
        }

        // Activities from parameters, range scan first.
        [Fact]
        public void CreateActivities_RangeThenImage()
        {
            var sp = new ScanParameter();
            sp.StandardScanSetting.ResolutionType = ResolutionType.MedRes;
            sp.StandardScanSetting.QualityType = QualityType.Acc2_MovMean0;
            sp.TaskType = TaskType.DoubleScanAndImaging;
            sp.CameraSettingInternal = new CameraSetting(TimeSpan.FromMilliseconds(40), ImageExposureType.Fixed, ImagingMode.Normal, Face.I);

            // The range scan comes first in the list and the image scan second.
            List<Activity> activities = sp.CreateActivities(0.5, null, true, false, "scan");

            Assert.Equal(2, activities.Count);
            var rs = Assert.IsType<RangeScan>(activities[0]);
            // MedRes comes out as a 0.1 step at 100 m.
            Assert.Equal(100.0, rs.Distance);
            Assert.Equal(0.1, rs.AzResolution);
            Assert.Equal(QualityType.Acc2_MovMean0, rs.QualityType);
            Assert.True(rs.DoubleScan);
            Assert.True(rs.CubeMap);
            Assert.Equal(0.0, rs.MinRange);
            Assert.Equal(1200.0, rs.MaxRange);
            Assert.Equal("scan", rs.Name);
            var image = Assert.IsType<ImageScan>(activities[1]);
            Assert.False(image.AutoExposure);
            Assert.Equal(TimeSpan.FromMilliseconds(40), image.ExposureTime);
            Assert.Equal(1920, image.PictureHeight);

            sp.CameraType = CameraType.ExternalCamera;
            sp.TaskType = TaskType.Imaging;
            // With the external camera and imaging only, the single activity is an
            // ImageScanExtCam.
            Assert.IsType<ImageScanExtCam>(Assert.Single(sp.CreateActivities(0.5, null, false, false)));

            sp.StandardScanSetting.ResolutionType = ResolutionType.PreviewRes;
            // PreviewRes has no range scan mapping and throws NotSupportedException.
            Assert.Throws<NotSupportedException>(() => sp.CreateRangeScanActivity(0, ScanSettingType.Standard, false, false));
        }

        // Narrow windows are widened and written back into the parameters.
        [Fact]
        public void StretchWindow_AndGetValidWindow_WidenNarrowWindows()
        {
            // 0.1 m at 10 m is a 10 mrad step: a 5 mrad wide window is under two steps.
            var sp = CustomParameter(1.0, 1.005, 0.5, 0.0);
            HxWindow stretched = sp.StretchWindow(10, 0.1, 0.1, 0);
            // The 5 mrad width is under two 10 mrad steps, so it grows to three steps,
            // 3·atan(0.01) ≈ 0.030 rad, around the old centre of 1.0025; the 0.5 rad height is
            // already wide enough and stays.
            Assert.Equal(3 * Math.Atan(0.01), stretched.DeltaAz, 6);
            Assert.Equal(0.5, stretched.DeltaEl, 9);
            Assert.Equal(1.0025, stretched.Center.Az, 9);
            // The widened window is written back into CustomLeft and CustomRight.
            Assert.Equal(3 * Math.Atan(0.01), sp.CustomRight - sp.CustomLeft, 6);

            // The fence of 2 mrad applies whatever the resolution.
            var small = CustomParameter(1.0, 1.0005, 0.5, 0.4995);
            small.CustomScanSetting.SetResolution(0.001);
            // Both 0.5 mrad sides end at MinFenceSizeInRad, and the custom top and bottom are
            // rewritten to match.
            RangeScan rs = small.CreateRangeScanActivity(0, ScanSettingType.Custom, false, false);
            Assert.Equal(ScanParameterExtension.MinFenceSizeInRad, rs.Window.DeltaAz, 6);
            Assert.Equal(ScanParameterExtension.MinFenceSizeInRad, rs.Window.DeltaEl, 9);
            Assert.Equal(ScanParameterExtension.MinFenceSizeInRad, small.CustomTop - small.CustomBottom, 9);

            HxWindow wide = new HxWindow(1.0, 0.0, 0.01, 0.01);
            // A window that is already wide enough comes back as the same instance.
            Assert.Same(wide, small.GetValidWindow(wide));
        }

        // Parameters rebuilt from an activity group.
        [Fact]
        public void CreateScanParameter_FromGroup_SetsTaskTypeAndSettings()
        {
            var sp = CustomParameter(1.0, 2.0, 0.5, 0.0);
            sp.CustomScanSetting.QualityType = QualityType.Acc4_MovMean0_Range;
            sp.CustomScanSetting.RangeScanMode = RangeScanMode.Range;
            sp.TaskType = TaskType.DoubleScan;
            RangeScan rs = sp.CreateRangeScanActivity(0, ScanSettingType.Custom, false, false);
            var image = new ImageScan(sp.GetWindow(), FieldOfViewType.Custom, 960, 960, true, false, TimeSpan.FromMilliseconds(20), ImageWhiteBalance.Sunny, ImagingMode.Normal);

            // An image scan plus a double range scan maps back to DoubleScanAndImaging, and the
            // 960 × 960 picture and the range scan's quality and mode are restored.
            ScanParameter both = ScanParameterExtension.CreateScanParameter(new ActivityGroup("g", image, rs));
            Assert.Equal(TaskType.DoubleScanAndImaging, both.TaskType);
            Assert.Equal(ScanSettingType.Custom, both.ActiveScanSetting);
            Assert.Equal(QualityType.Acc4_MovMean0_Range, both.CustomScanSetting.QualityType);
            Assert.Equal(RangeScanMode.Range, both.CustomScanSetting.RangeScanMode);
            Assert.Equal(ImageResolution.Res960_960, both.ImageResolution);
            Assert.Equal(ImageExposureType.SemiAuto, both.CameraSettingInternal.ExposureType);

            // A lone range scan gives RangeScan, and a lone external camera scan gives Imaging
            // with CameraType.ExternalCamera.
            Assert.Equal(TaskType.RangeScan, ScanParameterExtension.CreateScanParameter(new ActivityGroup("r", Scan(0.1, 0.01, null))).TaskType);
            var ext = new ImageScanExtCam(sp.GetWindow(), FieldOfViewType.Custom, TimeSpan.Zero);
            ScanParameter imageOnly = ScanParameterExtension.CreateScanParameter(new ActivityGroup("i", ext));
            Assert.Equal(TaskType.Imaging, imageOnly.TaskType);
            Assert.Equal(CameraType.ExternalCamera, imageOnly.CameraType);
        }

        // Only the 360° settings count.
        [Fact]
        public void EqualsRegardingField360_ComparesStandardSettingOnly()
        {
            var sp = new ScanParameter();
            ScanParameter other = sp.CloneT();
            other.CustomScanSetting.Distance = 50;
            // SetTime's result is assigned back to the clone.
            other.CameraSettingExternal = other.CameraSettingExternal.SetTime(TimeSpan.FromSeconds(1));
            // The custom distance and the external camera time are ignored, but a change to the
            // standard vertical resolution is not.
            Assert.True(sp.EqualsRegardingField360(other));
            other.StandardScanSetting.VerticalResolution = 0.02;
            Assert.False(sp.EqualsRegardingField360(other));
        }

        // Validation of settings and activities, one case per flag.
        [Fact]
        public void Validator_ReportsEachFlag()
        {
            var validator = new ScanParameterValidator(ScannerType.ScanStationP40);
            var sp = new ScanParameter();
            // The defaults validate; each case below changes one thing, which stays in place for
            // the next case unless it is reset.
            Assert.Equal(ValidationStatus.Valid, validator.ValidateScanParameters(sp));

            sp.StandardScanSetting.Distance = 0;
            Assert.Equal(ValidationStatus.UndefinedDistance, validator.ValidateScanParameters(sp));
            sp.StandardScanSetting.Distance = 10;
            sp.StandardScanSetting.QualityType = QualityType.Acc8_MovMean0_Range;
            // A quality from the Range family is refused here as InconsistentScanMode.
            Assert.Equal(ValidationStatus.InconsistentScanMode, validator.ValidateScanParameters(sp));
            sp.StandardScanSetting.QualityType = QualityType.Acc32_MovMean0;
            sp.StandardScanSetting.VerticalResolution = 0.001;
            // Acc32 with a 0.001 vertical step is too slow in elevation.
            Assert.Equal(ValidationStatus.ElSpeedTooLow, validator.ValidateScanParameters(sp));
            sp.StandardScanSetting.SetResolution(0.00009);
            // Several problems at once come back as one OR-combined flag value.
            Assert.Equal(ValidationStatus.NumElTooBig | ValidationStatus.NumAzTooBig | ValidationStatus.ElSpeedTooLow | ValidationStatus.AzSpeedTooLow,
                         validator.ValidateScanParameters(sp));
            // A custom window 0.2 mrad wide is too small.
            Assert.Equal(ValidationStatus.WindowTooSmall, validator.ValidateScanParameters(CustomParameter(1.0, 1.0002, 0.5, 0.0)));

            Assert.Equal(ValidationStatus.ActivityNull, validator.ValidateActivity(null));
            Assert.Equal(ValidationStatus.Valid, validator.ValidateActivity(Scan(0.1, 0.005, QualityType.Acc4_MovMean0)));
            // A 0.5 rad window at a 0.1 step is too fast in azimuth.
            Assert.Equal(ValidationStatus.AzSpeedTooHigh, validator.ValidateActivity(Scan(0.5, 0.1, QualityType.Acc4_MovMean0)));
            RangeScan fineAz = Scan(0.1, 0.005, QualityType.Acc4_MovMean0);
            fineAz.AzResolution = 0.00003;
            Assert.Equal(ValidationStatus.AzSpeedTooLow, validator.ValidateActivity(fineAz));
            // Without a quality the activity cannot be checked.
            Assert.Equal(ValidationStatus.UndefinedQualityType, validator.ValidateActivity(Scan(0.1, 0.005, null)));
            Assert.Equal(ValidationStatus.Valid, validator.ValidateActivity(Scan(0.1, 0.005, QualityType.ScanFixAPDVolt)));
            var image = new ImageScan(new HxWindow(0, 0, 1e-4, 0.1), FieldOfViewType.Custom, 640, 640, true, true, TimeSpan.Zero, ImageWhiteBalance.Sunny, ImagingMode.Normal);
            // Image activities are checked for window size too.
            Assert.Equal(ValidationStatus.WindowTooSmall, validator.ValidateActivity(image));
        }

        // A range scan is adjusted until it validates.
        [Fact]
        public void GetValidRangeScanParameters_AdjustsUntilValid()
        {
            var validator = new ScanParameterValidator(ScannerType.ScanStationP40);
            RangeScan slow = Scan(0.1, 0.001, QualityType.Acc16_MovMean0);
            // Returns true once the scan is valid; here lowering the quality from Acc16 to Acc1
            // was enough.
            Assert.True(validator.GetValidRangeScanParameters(slow));
            Assert.Equal(QualityType.Acc1_MovMean0, slow.QualityType);
            Assert.Equal(ValidationStatus.Valid, validator.ValidateActivity(slow));

            RangeScan narrow = Scan(5e-4, 0.012, QualityType.Acc1_MovMean0);
            Assert.True(validator.GetValidRangeScanParameters(narrow));
            // The 0.012 elevation step becomes 0.008.
            Assert.Equal(0.008, narrow.ElResolution);

            // A Range quality in Speed mode cannot be repaired, so false is returned.
            Assert.False(validator.GetValidRangeScanParameters(Scan(0.1, 0.005, QualityType.Acc4_MovMean0_Range)));
        }

        // Target scan parameters; LongRange keeps its own fastest quality.
        [Fact]
        public void GetValidTargetScanParameters_LowersQualityThenCoarsensSteps()
        {
            var validator = new ScanParameterValidator(ScannerType.ScanStationP40);
            var az = new AngularResolution(Distance.FromMeters(0.001), Distance.FromMeters(10));
            var el = new AngularResolution(Distance.FromMeters(0.0002), Distance.FromMeters(10));
            var quality = QualityType.Acc32_MovMean0;
            // Lowering the quality to Acc1 is enough here, so the elevation step stays at 0.2 mm.
            validator.GetValidTargetScanParameters(RangeScanMode.Speed, 0.0, ref az, ref el, ref quality);
            Assert.Equal(QualityType.Acc1_MovMean0, quality);
            Assert.Equal(0.0002, el.DistanceStep.Meters, 9);

            az = el = new AngularResolution(Distance.FromMeters(0.0001), Distance.FromMeters(10));
            quality = QualityType.Acc4_MovMean0_LongRange;
            validator.GetValidTargetScanParameters(RangeScanMode.LongRange, 1.0, ref az, ref el, ref quality);
            // LongRange steps down within its own family and stops at Acc2, where the elevation
            // speed reaches at least 3 Hz.
            Assert.Equal(QualityType.Acc2_MovMean0_LongRange, quality);
            Assert.True(validator.CalculateElevationSpeedInHz(el, quality, RangeScanMode.LongRange) >= 3.0);

            az = el = new AngularResolution(Distance.FromMeters(0.00001), Distance.FromMeters(10));
            quality = QualityType.Acc2_MovMean0_Range;
            validator.GetValidTargetScanParameters(RangeScanMode.Range, 0.0, ref az, ref el, ref quality);
            // A Range quality steps down to Acc1 of the Range family.
            Assert.Equal(QualityType.Acc1_MovMean0_Range, quality);

            quality = QualityType.Acc4_MovMean0_Range;
            // xUnit's Assert.Throws needs the exact type, so the validator must throw
            // System.Exception itself, not a subclass, for a Range quality in Speed mode.
            Assert.Throws<Exception>(() => validator.GetValidTargetScanParameters(RangeScanMode.Speed, 0.0, ref az, ref el, ref quality));
        }

        // Quality tables per family.
        [Fact]
        public void QualityCalculations_FactoryAndLookups()
        {
            // GetScannerType needs the full enum name, so P16 is refused.
            Assert.Equal(ScannerType.ScanStationP16, QualityCalulationsFactory.GetScannerType("ScanStationP16"));
            Assert.Throws<ArgumentException>(() => QualityCalulationsFactory.GetScannerType("P16"));
            Assert.Throws<ArgumentException>(() => QualityCalulationsFactory.Create(ScannerType.ScanStationUnknown));
            // The profiler falls under the P20 settings family.
            Assert.Equal(ScanSettingsFamily.ScanSettingsFamilyP20, QualityCalulationsFactory.GetScanSettingsFamily(ScannerType.ProfilerP01));

            IQualityCalulations p40 = QualityCalulationsFactory.Create(ScannerType.ScanStationP50);
            // The P50 uses the P40 calculations.
            Assert.IsType<P40QualityCalculations>(p40);
            Assert.NotNull(p40.Validator);
            Assert.Equal(QualityType.Acc4_MovMean0_Range, p40.GetQualityType(1, ResolutionType.HighRes, RangeScanMode.Range));
            Assert.Equal(1, p40.GetQualityIndex(QualityType.Acc8_MovMean0, 0.025, RangeScanMode.Speed));
            Assert.Equal(5, p40.GetResolutionIdx(0.00157));
            Assert.Equal(RangeScanMode.MediumRange, p40.QualityType2RangeScanMode(QualityType.Acc2_MovMean0_MediumRange));
            var highest = new AngularResolution(Distance.FromMeters(0.0031), Distance.FromMeters(20));
            // 3.1 mm at 20 m with Acc2 LongRange is moved to Acc1 LongRange.
            Assert.Equal(QualityType.Acc1_MovMean0_LongRange, p40.RecommendQualityType(QualityType.Acc2_MovMean0_LongRange, highest, RangeScanMode.LongRange));
            var coarse = new AngularResolution(Distance.FromMeters(0.05), Distance.FromMeters(10));
            // A 5 cm step at 10 m fails for LongRange in both overloads, and no quality can be
            // recommended for it.
            Assert.False(p40.CheckParameters(QualityType.Acc1_MovMean0_LongRange, coarse, RangeScanMode.LongRange));
            Assert.False(((P40QualityCalculations)p40).CheckParameters(0, coarse, RangeScanMode.LongRange));
            Assert.Equal(QualityType.NotDefined, p40.RecommendQualityType(QualityType.Acc1_MovMean0_LongRange, coarse, RangeScanMode.LongRange));

            IQualityCalulations p20 = QualityCalulationsFactory.Create(ScannerType.ScanStationP20);
            Assert.IsType<P20QualityCalculationsV2>(p20);
            Assert.Equal(QualityType.Acc16_MovMean0, p20.GetQualityType(9, ResolutionType.HighRes, RangeScanMode.Range));
            Assert.Equal(2, p20.GetQualityIndex(QualityType.Acc4_MovMean0, ResolutionType.HigherRes, RangeScanMode.Speed));
            Assert.Equal(0.00625, p20.GetResolution(ResolutionType.HighRes));
            // The property returns the static table instance itself.
            Assert.Same(P20QualityCalulations.SupportedResolutionsTable, p20.SupportedResolutionsTable);
            var detail = new AngularResolution(Distance.FromMeters(0.00078), Distance.FromMeters(10));
            Assert.True(p20.CheckParameters(QualityType.Acc2_MovMean0, detail, RangeScanMode.Speed));
            Assert.False(p20.CheckParameters(QualityType.NotDefined, detail, RangeScanMode.Speed));
            // Starting from NotDefined, the recommendation for 0.78 mm at 10 m in Speed mode is
            // Acc2.
            Assert.Equal(QualityType.Acc2_MovMean0, p20.RecommendQualityType(QualityType.NotDefined, detail, RangeScanMode.Speed));
            // The P20 tables know no quality from the Range family.
            Assert.Throws<ArgumentOutOfRangeException>(() => p20.QualityType2RangeScanMode(QualityType.Acc1_MovMean0_Range));
        }

        // Resolution stepping on a range scan (P40 tables).
        [Fact]
        public void RangeScanExtension_StepsResolutionAndQuality()
        {
            RangeScan rs = Scan(0.1, 0.004, null);
            // 0.004 is snapped to the 0.005 table step, and Acc4 is chosen.
            rs.FindCorrectParameters(1, ScannerType.ScanStationP40);
            Assert.Equal(0.005, rs.AzResolution);
            Assert.Equal(0.005, rs.ElResolution);
            Assert.Equal(QualityType.Acc4_MovMean0, rs.QualityType);

            // The first speed-up lowers the quality to Acc1; the next one, with no lower quality
            // left, coarsens the elevation step to 0.008.
            rs.IncreaseAngularSpeed();
            Assert.Equal(QualityType.Acc1_MovMean0, rs.QualityType);
            rs.IncreaseAngularSpeed();
            Assert.Equal(0.008, rs.ElResolution);
            rs.DecreaseResolution();
            Assert.Equal(0.005, rs.AzResolution);

            rs.AzResolution = rs.ElResolution = 0.02;
            // 0.02 is the end for IncreaseResolution and 0.001 the end for DecreaseResolution;
            // both throw System.Exception itself.
            Assert.Throws<Exception>(() => rs.IncreaseResolution());
            rs.AzResolution = rs.ElResolution = 0.001;
            Assert.Throws<Exception>(() => rs.DecreaseResolution());
            // GetMaxValidResolution settles both steps at 0.002 for this window.
            rs.GetMaxValidResolution(131068);
            Assert.Equal(0.002, rs.AzResolution);
            Assert.Equal(0.002, rs.ElResolution);
        }

        // A window too small for two samples becomes three angular steps wide.
        [Fact]
        public void IncreaseWindow_WidensToThreeAngularSteps()
        {
            RangeScan rs = Scan(1e-4, 0.01, QualityType.Acc1_MovMean0);
            // A 0.1 mrad window is under two 1 mrad steps (0.01 at 10 m), so it becomes three
            // steps wide, and three steps span four samples.
            rs.IncreaseWindow();
            Assert.Equal(3 * Math.Atan(0.001), rs.Window.DeltaAz, 9);
            Assert.Equal(3 * Math.Atan(0.001), rs.Window.DeltaEl, 9);
            Assert.Equal(4, rs.NumAz);

            RangeScan far = Scan(1e-5, 0.5, QualityType.Acc1_MovMean0, RangeScanMode.Speed, 10000);
            far.IncreaseWindow();
            // At 10 km a 0.5 step is about 0.05 mrad, so three steps would be 0.15 mrad; the width
            // is raised instead to one arc minute, π/10800 ≈ 0.29 mrad.
            Assert.Equal(Angle.FromDegreeMinSec(0, 1, 0).Radian, far.Window.DeltaAz, 9);
        }

        // Range-mode limits.
        [Fact]
        public void RangeScanModeExtension_Limits()
        {
            // Range counts as a standard mode and MediumRange as an extended one.
            Assert.False(RangeScanMode.Range.IsExtendedMode());
            Assert.True(RangeScanMode.MediumRange.IsExtendedMode());
            Assert.Equal(0.05, RangeScanMode.Speed.GetLowestResolution());
            Assert.Equal(0.00625, RangeScanMode.LongRange.GetLowestResolution());
            Assert.Equal(0.00156, RangeScanMode.LongRange.GetHighestResolution());
            Assert.Equal(0.00078, RangeScanMode.MediumRange.GetHighestResolution());
            // 9 is not a RangeScanMode value.
            Assert.Throws<ArgumentOutOfRangeException>(() => ((RangeScanMode)9).IsExtendedMode());
        }

        // Scale factor on a sensor vector.
        [Fact]
        public void EnvironmentalCorrection_ScalesAndUnscales()
        {
            var correction = new EnvironmentalCorrection(20, 1000, 0, 0, 100, 50, true);
            SensorVector scaled = correction.GetScaledMeasuredCenter(SensorVector.FromXYZ(10, 20, 5));
            // X is scaled by both factors and Z by the atmospheric one only; unscaling gives back
            // the original Y of 20.
            Assert.Equal(10 * correction.AtmosphericScaleFactor * correction.GeometricScaleFactor, scaled.X, 6);
            Assert.Equal(5 * correction.AtmosphericScaleFactor, scaled.Z, 6);
            SensorVector back = correction.GetUnscaledMeasuredCenter(scaled);
            Assert.Equal(20.0, back.Y, 6);

            // With the fifth and sixth arguments set to 0, GetScaledMeasuredCenter returns null.
            Assert.Null(new EnvironmentalCorrection(20, 1000, 0, 0, 0, 0, true).GetScaledMeasuredCenter(back));
            // Calling it on a null correction returns null without a NullReferenceException, so
            // GetUnscaledMeasuredCenter is an extension method that accepts null.
            Assert.Null(((EnvironmentalCorrection)null).GetUnscaledMeasuredCenter(back));
        }

        // Target centres with and without the scale factor.
        [Fact]
        public void TargetScanCenters_WithAndWithoutScaleFactor()
        {
            var projectId = Guid.NewGuid();
            var station = new Point("S1", projectId, CoordinateType.Manual, 100, 200, 10);
            var setup = new Setup("setup", SetupMethod.StandardSetup, station, "1", "P40", "1.0", 1.5);
            var store = new InMemoryScanStore();
            store.Add(setup);

            var correction = new EnvironmentalCorrection(20, 1000, 0, 0, 1000, 0, true);
            var result = new TargetScanResult(Guid.NewGuid(), Guid.NewGuid(), projectId, setup.Id, Guid.NewGuid(), DateTime.Now)
            {
                Target = new Target("T1", "HDS", TargetFitType.Hds6, 0.15, 0, 0),
                Face = Face.I,
                MeasuredCenterFaceI = correction.GetScaledMeasuredCenter(SensorVector.FromXYZ(30, 40, 2)),
                EnvironmentalCorrection = correction,
            };
            // Fills CenterFaceI from the setup, which GetCenterFaceI with true then reads back.
            result.UpdateCenterCoordinates(setup);

            // false unscales the stored centre back to (30, 40, 2), while true returns the stored
            // instance itself.
            SensorVector unscaled = result.GetMeasuredCenterFaceI(false);
            Assert.Equal(30.0, unscaled.X, 5);
            Assert.Equal(2.0, unscaled.Z, 5);
            Assert.Same(result.MeasuredCenterFaceI, result.GetMeasuredCenter(true));

            Vector scaledCenter = result.GetCenterFaceI(store, true);
            Assert.Equal(result.CenterFaceI.Easting, scaledCenter.Easting, 9);
            // The unscaled centre is the station coordinate plus GetVectorToTargetGround with
            // false; its height is station 10 + 1.5 from the setup + target z of 2.0 = 13.5.
            Vector center = result.GetCenter(store, false);
            Vector expected = setup.StationPoint.CurrentCoordinate + result.GetVectorToTargetGround(setup, result.MeasuredCenterFaceI, false);
            Assert.Equal(expected.Easting, center.Easting, 6);
            Assert.Equal(expected.Northing, center.Northing, 6);
            Assert.Equal(10 + 1.5 + 2.0, center.Height, 5);
            // The scaled and unscaled centres must differ in easting at three decimals.
            Assert.NotEqual(scaledCenter.Easting, center.Easting, 3);

            // There is no face II measurement, so the face II lookups return null; switching Face
            // to II makes the face-following getters return null too.
            Assert.Null(result.GetCenterFaceII(store, true));
            Assert.Null(result.GetMeasuredCenterFaceII(false));
            result.Face = Face.II;
            Assert.Null(result.GetCenter(store, true));
            Assert.Null(result.GetMeasuredCenter(false));
        }
    }
}
