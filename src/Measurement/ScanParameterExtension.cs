using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Alrinor.Scanning.Data;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// This class extends ScanParameter having methods for handling activities 
    /// </summary>
    public static class ScanParameterExtension
    {
        #region Attributes

        /// <summary>
        /// A scanWindow with an azimuth (or elevation) smaller than the MinFenceSizeInRad is not allowed.
        /// </summary>
        internal const double MinFenceSizeInRad = 2.0E-3;

        /// <summary>
        /// Angle comparisons with larger value will be in error
        /// </summary>
        internal static readonly double AngleEpsilon = 1e-8;

        #endregion

        #region Methods

        /// <summary>
        /// This methods returns a list of activities based on the information
        /// of the passed ScanParameter object.
        /// </summary>
        /// <param name="scanParameter"> the scan parameters</param>
        /// <param name="currentAz"> the current rotary angle</param>
        /// <param name="environmentalCorrection"> the environmental type</param>
        /// <param name="lookupTablesAvailable"> indicates if the comparator values are available</param>
        /// <param name="cubemapAvailable"> indicates if the cylinder correction values are available</param>
        /// <param name="name ">Name for the activity</param>
        /// <returns> a list of activities based on the given data</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Activity> CreateActivities(this ScanParameter scanParameter, double currentAz,
                                                      EnvironmentalCorrection environmentalCorrection,
                                                      bool lookupTablesAvailable, bool cubemapAvailable,
                                                      string name = null)
        {
            // Empty for any task type not listed below, such as Empty; no exception is thrown.
            List<Activity> activities = new List<Activity>();

            // The switch reads CurrentScanSetting.TaskType, but the range activity is built from
            // ActiveScanSetting, so both must agree for the result to match.
            switch (scanParameter.CurrentScanSetting.TaskType)
            {
                case TaskType.RangeScan:
                case TaskType.DoubleScan:
                    activities.Add(scanParameter.CreateRangeScanActivity(currentAz, scanParameter.ActiveScanSetting,
                                                                       lookupTablesAvailable, cubemapAvailable, name, environmentalCorrection));
                    break;
                case TaskType.Imaging:
                    activities.Add(scanParameter.CreateImagingActivity(currentAz));
                    break;
                // Range activity is added before the imaging activity; callers that walk the list
                // in order get the range scan first.
                case TaskType.RangeAndImaging:
                case TaskType.DoubleScanAndImaging:
                    activities.Add(scanParameter.CreateRangeScanActivity(currentAz, scanParameter.ActiveScanSetting,
                                                                       lookupTablesAvailable, cubemapAvailable, name, environmentalCorrection));
                    activities.Add(scanParameter.CreateImagingActivity(currentAz));
                    break;
            }

            return activities;
        }

        /// <summary>
        /// Creates the imaging activity.
        /// </summary>
        /// <param name="scanParameter">The scan parameter.</param>
        /// <param name="currentAz">The current az.</param>
        /// <param name="cameraType">Type of the camera.</param>
        /// <returns>A valid <see cref="Activity"/>.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Activity CreateImagingActivity(this ScanParameter scanParameter, double currentAz, CameraType cameraType)
        {
            // The window is only checked against the minimum fence size here, not stretched to the
            // range resolution as range scans are.
            HxWindow imageWindow = scanParameter.GetValidWindow(scanParameter.GetWindow(currentAz));

            switch (cameraType)
            {
                case CameraType.InternalCamera:

                    return new ImageScan(
                        imageWindow,
                        scanParameter.FieldOfViewType,
                        (int)scanParameter.ImageResolution,
                        (int)scanParameter.ImageResolution,
                        true,
                        scanParameter.CameraSettingInternal.ExposureType == Alrinor.Scanning.Control.ImageExposureType.Auto,
                        scanParameter.CameraSettingInternal.ExposureType == Alrinor.Scanning.Control.ImageExposureType.Fixed ? scanParameter.CameraSettingInternal.ExposureTime : TimeSpan.Zero,
                        scanParameter.ImageWhiteBalance,
                        scanParameter.CameraSettingInternal.ImagingMode
                        );

                case CameraType.ExternalCamera:
                    return new ImageScanExtCam(imageWindow,
                        scanParameter.FieldOfViewType,
                        scanParameter.CameraSettingExternal.ExposureType == Alrinor.Scanning.Control.ImageExposureType.Auto ? new TimeSpan(0) :
                            scanParameter.CameraSettingExternal.ExposureTime,
                        false);

                default:
                    throw new InvalidEnumArgumentException("cameraType");
            }
        }

        /// <summary>
        /// Creates the imaging activity for the camera type of the scan parameter.
        /// </summary>
        /// <param name="scanParameter">The scan parameter.</param>
        /// <param name="currentAz">The current az.</param>
        /// <returns>A valid <see cref="Activity"/>.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Activity CreateImagingActivity(this ScanParameter scanParameter, double currentAz)
        {
            return scanParameter.CreateImagingActivity(currentAz, scanParameter.CameraType);
        }


        /// <summary>
        /// This method returns a new range scan activity based on the camera parameters
        /// </summary>
        /// <param name="scanParameter">Parameter container</param>
        /// <param name="currentAz"> the current rotary angle</param>
        /// <param name="activeScanSetting"> the setting that should be used</param>
        /// <param name="lookupTablesAvailable">indicates if look up tables are available</param>
        /// <param name="cubemapAvailable"> indicates if the cylinder correction values are available</param>
        /// <param name="name "> name of the<see cref="Activity"/></param>
        /// <param name="environmentalCorrection">the environmental correction</param>    
        /// <returns> a new range scan activity based on the camera parameters</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RangeScan CreateRangeScanActivity(this ScanParameter scanParameter, double currentAz,
                                                      ScanSettingType activeScanSetting, bool lookupTablesAvailable,
                                                      bool cubemapAvailable, string name = null, EnvironmentalCorrection environmentalCorrection = null)
        {
            // Null is swapped for the LSA correction here, so callers can omit the argument
            // without RangeScan ever receiving null.
            if (environmentalCorrection == null)
            {
                environmentalCorrection = EnvironmentalCorrection.LsaCorrection;
            }
            ScanSetting scanSetting = scanParameter.GetScanSetting(activeScanSetting);


            double distance;
            // Preset resolutions all assume a 100 m reference distance; only Custom uses the
            // setting's own distance.
            switch (scanSetting.ResolutionType)
            {
                case ResolutionType.LowRes:
                case ResolutionType.MedRes:
                case ResolutionType.HighRes:
                case ResolutionType.HighestRes:
                    distance = 100.0;
                    break;
                case ResolutionType.Custom:
                    distance = scanSetting.Distance;
                    break;
                default:
                    throw new System.NotSupportedException();
            }


            // Preset resolutions give the point spacing at the reference distance, the same value
            // horizontally and vertically, e.g. MedRes gives 0.1 at 100 m.
            double hzRes;
            switch (scanSetting.ResolutionType)
            {
                case ResolutionType.HighestRes:
                    hzRes = 0.02;
                    break;
                case ResolutionType.HighRes:
                    hzRes = 0.05;
                    break;
                case ResolutionType.MedRes:
                    hzRes = 0.1;
                    break;
                case ResolutionType.LowRes:
                    hzRes = 0.2;
                    break;
                case ResolutionType.Custom:
                    hzRes = scanSetting.HorizontalResolution;
                    break;
                default:
                    throw new System.NotSupportedException();
            }

            double vRes;
            switch (scanSetting.ResolutionType)
            {
                case ResolutionType.HighestRes:
                    vRes = 0.02;
                    break;
                case ResolutionType.HighRes:
                    vRes = 0.05;
                    break;
                case ResolutionType.MedRes:
                    vRes = 0.1;
                    break;
                case ResolutionType.LowRes:
                    vRes = 0.2;
                    break;
                case ResolutionType.Custom:
                    vRes = scanSetting.VerticalResolution;
                    break;
                default:
                    throw new System.NotSupportedException();
            }

            // Abs keeps a negative custom distance from producing a negative angular step.
            // StretchWindow may also write the widened window back into the scan parameters.
            HxWindow window = scanParameter.StretchWindow(Math.Abs(distance), hzRes, vRes, currentAz);
            var scan = new RangeScan(window, scanParameter.FieldOfViewType, scanSetting.ResolutionType, scanSetting.RangeScanMode, distance, hzRes, vRes, environmentalCorrection, name);
            // Double scan is decided from scanParameter.TaskType, not from the CurrentScanSetting
            // task type used in CreateActivities.
            scan.SetDoubleScan(scanParameter.IsDoubleScanTask());
            ScanParameter.Tracer.TraceEvent(TraceEventType.Verbose, 0, "CreateRangeScanActivity: NumAz {0} NumEl {1} DoubleScan {2}", scan.NumAz, scan.NumEl, scan.DoubleScan);

            // The cube map is only considered for the Standard setting. TargetAll uses it whenever
            // lookup tables exist; Custom uses it only if no cylinder correction is available too.
            // All other cases leave it off.
            bool useCubemap = false;
            if (activeScanSetting == ScanSettingType.Standard)
            {
                switch (scanParameter.FieldOfViewType)
                {
                    case FieldOfViewType.TargetAll:
                        useCubemap = lookupTablesAvailable;
                        break;
                    case FieldOfViewType.Custom:
                        useCubemap = lookupTablesAvailable && !cubemapAvailable;
                        break;
                }
            }
            scan.SetCubeMap(useCubemap);

            scan.SetScanModeParameters(null, scanSetting.QualityType, null, null);

            // Disabled limits fall back to 0 and 1200 so the limiter always gets a full range,
            // even when the filter itself is turned off.
            double minRange = scanParameter.MinMaxFilter.ApplyMinRange ? scanParameter.MinMaxFilter.MinRange : 0;
            double maxRange = scanParameter.MinMaxFilter.ApplyMaxRange ? scanParameter.MinMaxFilter.MaxRange : 1200;
            scan.SetRangeLimiterFilter(scanParameter.MinMaxFilter.ApplyRangeFilter, minRange, maxRange);
            scan.SetTraceFilter(false);
            return scan;
        }

        /// <summary>
        /// Returns an instance of the appropriate scanSetting
        /// </summary>
        /// <param name="scanParameter"></param>
        /// <param name="activeScanSetting"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ScanSetting GetScanSetting(this ScanParameter scanParameter, ScanSettingType activeScanSetting)
        {
            // Any other ScanSettingType value throws rather than falling back to a default
            // setting.
            switch (activeScanSetting)
            {
                case ScanSettingType.Detail:
                    return scanParameter.DetailScanSetting;

                case ScanSettingType.Custom:
                    return scanParameter.CustomScanSetting;

                case ScanSettingType.Standard:
                    return scanParameter.StandardScanSetting;

                default:
                    throw new InvalidEnumArgumentException("activeScanSetting");
            }
        }

        /// <summary>
        /// this method stretches the window to the next bigger possible angular step
        /// </summary>
        /// <param name="scanParameter"></param>
        /// <param name="distance"> the used distance for our deviation calculation</param>
        /// <param name="hzRes"> the horizontal resolution of the bottom line</param>
        /// <param name="vRes"> the vertical resolution of the right line</param>
        /// <param name="currentAz"> the current rotary angle</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HxWindow StretchWindow(this ScanParameter scanParameter, double distance, double hzRes, double vRes, double currentAz)
        {
            bool resultChanged = false;
            // Works on the window for the current rotary angle, so the result depends on currentAz
            // as well as on the resolution.
            HxWindow baseWindow = scanParameter.GetWindow(currentAz);
            double deltaAzimuth = baseWindow.DeltaAz;
            double deltaElevation = baseWindow.DeltaEl;
            Distance dist = Distance.FromMeters(distance);

            Distance hDist = Distance.FromMeters(hzRes);
            AngularResolution hAngleRes = new AngularResolution(hDist, dist);
            // A window narrower than two angular steps is widened to three steps. Example: 0.1 m
            // spacing at 100 m is a step of about 1e-3 rad, so a window under 2e-3 rad becomes
            // about 3e-3 rad.
            if (baseWindow.DeltaAz < (hAngleRes.AngleStep.Radian * 2.0))
            {
                deltaAzimuth = hAngleRes.AngleStep.Radian * 3.0;
                resultChanged = true;
                ScanParameter.Tracer.TraceEvent(TraceEventType.Verbose, 0, "Scan Window Stretched deltaAzimuth from {0} to {1}", baseWindow.DeltaAz, deltaAzimuth);
            }

            Distance vDist = Distance.FromMeters(vRes);
            AngularResolution vAngleRes = new AngularResolution(vDist, dist);
            if (baseWindow.DeltaEl < (vAngleRes.AngleStep.Radian * 2.0))
            {
                deltaElevation = vAngleRes.AngleStep.Radian * 3.0;
                resultChanged = true;
                ScanParameter.Tracer.TraceEvent(TraceEventType.Verbose, 0, "Scan Window Stretched deltaElevation from {0} to {1}", baseWindow.DeltaEl, deltaElevation);
            }

            // Only a widened window is written back into the field of view; an unchanged one
            // leaves the scan parameters as they were.
            if (resultChanged)
            {
                baseWindow = new HxWindow(baseWindow.Center, deltaAzimuth, deltaElevation);
                scanParameter.SetFieldOfView(baseWindow);
            }

            // Runs after stretching, so the minimum fence size is still enforced when the
            // resolution step is finer than the fence.
            baseWindow = scanParameter.GetValidWindow(baseWindow);
            return baseWindow;
        }


        /// <summary>
        /// This method makes a validity check for the platform movements
        /// </summary>
        /// <param name="scanParameter"></param>
        /// <param name="window"> A given window which will be checked for validity regarding the fence size for platform movements</param>
        /// <returns> a valid window for platform movements</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static HxWindow GetValidWindow(this ScanParameter scanParameter, HxWindow window)
        {
            bool resultChanged = false;
            double deltaAzimuth = window.DeltaAz;
            double deltaElevation = window.DeltaEl;

            // AngleEpsilon keeps a window that is already at the fence size, apart from rounding,
            // from being logged and reset again.
            if ((window.DeltaAz + AngleEpsilon) < MinFenceSizeInRad)
            {
                deltaAzimuth = MinFenceSizeInRad;
                resultChanged = true;
                ScanParameter.Tracer.TraceEvent(TraceEventType.Verbose, 0, "Scan Window Set deltaAzimuth from {0} to minFenceSize {1}", window.DeltaAz, deltaAzimuth);
            }

            if ((window.DeltaEl + AngleEpsilon) < MinFenceSizeInRad)
            {
                deltaElevation = MinFenceSizeInRad;
                resultChanged = true;
                ScanParameter.Tracer.TraceEvent(TraceEventType.Verbose, 0, "Scan Window Set deltaElevation from {0} to minFenceSize {1}", window.DeltaEl, deltaElevation);
            }

            if (resultChanged)
            {
                // The center is kept and only the deltas grow; the widened window is also stored
                // back into the scan parameters.
                window = new HxWindow(window.Center, deltaAzimuth, deltaElevation);
                scanParameter.SetFieldOfView(window);
            }

            return window;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsDoubleScanTask(this ScanParameter scanParameter)
        {
            return (scanParameter.TaskType == TaskType.DoubleScan || scanParameter.TaskType == TaskType.DoubleScanAndImaging);
        }

        /// <summary>
        /// Creates a new ScanParameter based on the given ActivityGroup. Because an ActivityGroup
        /// contains the same activities there can only be created very limited ScanParameters that are
        /// capable of representing a Scan.
        /// </summary>
        /// <param name="group">activity group to be used to create the ScanParameters</param>
        /// <returns>new ScanParameters based on the given GroupActivity, null if ScanParameters can't represent the ActivityGroup</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ScanParameter CreateScanParameter(ActivityGroup group)
        {
            // Activities are applied in list order, so a later activity of the same kind
            // overwrites the values an earlier one set.
            ScanParameter sp = new ScanParameter();
            // Starts empty, so each activity adds its part of the task type.
            sp.TaskType = TaskType.Empty;
            foreach (Activity activity in group.Activities)
            {
                var rs = activity as RangeScan;
                if (rs != null)
                {
                    sp.FieldOfViewType = rs.FieldOfViewType;
                    // A Custom field of view maps to the Custom setting and any other field of
                    // view to Standard; Detail is never chosen here.
                    sp.ActiveScanSetting = rs.FieldOfViewType == FieldOfViewType.Custom ? ScanSettingType.Custom : ScanSettingType.Standard;
                    ScanSetting setting = sp.CurrentScanSetting;
                    setting.ResolutionType = rs.ResolutionType;
                    setting.RangeScanMode = rs.RangeScanMode;
                    if (rs.QualityType != null)
                        setting.QualityType = rs.QualityType.Value;
                    // TaskType
                    switch (sp.TaskType)
                    {
                        case TaskType.Imaging:
                            sp.TaskType = rs.DoubleScan ? TaskType.DoubleScanAndImaging : TaskType.RangeAndImaging;
                            break;
                        case TaskType.Empty:
                            sp.TaskType = rs.DoubleScan ? TaskType.DoubleScan : TaskType.RangeScan;
                            break;
                    }
                }
                else
                {
                    var imageScan = activity as ImageScan;
                    if (imageScan != null)
                    {
                        sp.FieldOfViewType = imageScan.FieldOfViewType;
                        sp.CameraType = CameraType.InternalCamera;
                        sp.CameraSettingInternal = new Alrinor.Scanning.Control.CameraSetting(imageScan.ExposureTime, imageScan.ImagingMode);
                        // The picture height is cast straight back to ImageResolution, since
                        // CreateImagingActivity passes the resolution as both width and height.
                        sp.ImageResolution = (ImageResolution)imageScan.PictureHeight;
                        sp.ImageWhiteBalance = imageScan.WhiteBalance;
                        sp.TaskType = WithImaging(sp.TaskType);
                    }
                    else
                    {
                        var imageScanExtCam = activity as ImageScanExtCam;
                        if (imageScanExtCam != null)
                        {
                            sp.FieldOfViewType = imageScanExtCam.FieldOfViewType;
                            sp.CameraType = CameraType.ExternalCamera;
                            sp.CameraSettingExternal = new Alrinor.Scanning.Control.CameraSetting(imageScanExtCam.IntegrationTime, Alrinor.Scanning.Control.ImagingMode.Normal);
                            sp.TaskType = WithImaging(sp.TaskType);
                        }
                    }
                }

            }
            return sp;
        }

        private static TaskType WithImaging(TaskType taskType)
        {
            switch (taskType)
            {
                case TaskType.Empty:
                    return TaskType.Imaging;
                case TaskType.RangeScan:
                    return TaskType.RangeAndImaging;
                case TaskType.DoubleScan:
                    return TaskType.DoubleScanAndImaging;
                default:
                    return taskType;
            }
        }

        /// <summary>
        /// Compares the 360-Scan settings
        /// </summary>
        /// <param name="scanParameters"></param>
        /// <param name="other">the set of parameters to compare against</param>
        /// <returns>true if the parameters equal the other parameters</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EqualsRegardingField360(this ScanParameter scanParameters, ScanParameter other)
        {
            // Only the Standard setting and the internal camera are compared; Custom and Detail
            // settings and the external camera are ignored.
            return scanParameters.FieldOfViewType == other.FieldOfViewType &&
                scanParameters.TaskType == other.TaskType &&
                scanParameters.StandardScanSetting.RangeScanMode == other.StandardScanSetting.RangeScanMode &&
                scanParameters.StandardScanSetting.ResolutionType == other.StandardScanSetting.ResolutionType &&
                Math.Abs(scanParameters.StandardScanSetting.HorizontalResolution - other.StandardScanSetting.HorizontalResolution) < 1e-8 &&
                Math.Abs(scanParameters.StandardScanSetting.VerticalResolution - other.StandardScanSetting.VerticalResolution) < 1e-8 &&
                Math.Abs(scanParameters.StandardScanSetting.Distance - other.StandardScanSetting.Distance) < Double.Epsilon &&
                scanParameters.StandardScanSetting.QualityType == other.StandardScanSetting.QualityType &&
                scanParameters.CameraSettingInternal.Equals(other.CameraSettingInternal) &&
                scanParameters.ImageResolution == other.ImageResolution &&
                scanParameters.ImageWhiteBalance == other.ImageWhiteBalance;
        }
        #endregion
    }
}
