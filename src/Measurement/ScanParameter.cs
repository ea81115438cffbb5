/*
 * Holds the settings for one scan: the field-of-view mode and its angular bounds in radians,
 * camera and image options, a range filter, and three ScanSetting objects (standard, custom and
 * detail), of which ActiveScanSetting selects the current one. Property setters store values and
 * raise PropertyChanged. Changes inside each ScanSetting are forwarded through SettingsChanged
 * handlers that the private setters attach. GetWindow turns the stored bounds into an HxWindow,
 * and SetFieldOfView, SetCustomFieldOfView and SetCustomWindow write bounds back from a window or
 * raw angles, partly bypassing the setters. Equality and CloneT cover every stored field, so
 * instances compare and copy by value.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using Alrinor.Scanning.Control;
using Alrinor.Scanning.Data;

namespace Alrinor.Scanning.Measurement
{
#pragma warning disable 660,661
    /// <summary>
    /// Only the DataMember properties are serialized. TaskType, OverviewRangeScanMode,
    /// DetailRangeScanMode and CurrentScanSetting are not stored; they read and write through the
    /// ScanSetting objects.
    /// </summary>
    [DataContract]
    public class ScanParameter : INotifyPropertyChanged, ICloneable, IEquatable<ScanParameter>
    {
        /// <summary>
        /// A single trace source shared by all instances. SetFieldOfView and SetCustomWindow log
        /// the resulting window through it.
        /// </summary>
        public static readonly TraceSource Tracer = new TraceSource("SCANPARAM");
        /// <summary>
        /// A tolerance of 0.001 degree, expressed in radians. The CustomLeft setter and GetWindow
        /// use it to treat nearly equal angles as equal.
        /// </summary>
        private static readonly double AngleResolution = Angle.FromDegree(0.001).Radian;

        /// <summary>
        /// The defaults select TargetAll. The custom window spans left 0 to right 2π, from a bottom
        /// of a quarter π up to TopLimit. TargetAll spans BottomLimit to TopLimit. The ScanSettings
        /// are assigned through the private setters so their SettingsChanged handlers are attached.
        /// DataContractSerializer does not run this constructor or the field initializers, so
        /// deserialized instances get values only from the data.
        /// </summary>
        public ScanParameter()
        {
            FieldOfViewType = FieldOfViewType.TargetAll;
            CustomLeft = 0;
            CustomRight = 2 * Math.PI;
            CustomTop = TopLimit;
            CustomBottom = 0.25 * Math.PI;
            TargetAllBottom = BottomLimit;
            TargetAllTop = TopLimit;
            StandardScanSetting = new ScanSetting();
            CustomScanSetting = new ScanSetting();
            DetailScanSetting = new ScanSetting();

            CameraSettingInternal = CameraSetting.AutoMode;
            CameraSettingExternal = CameraSetting.AutoMode;
            ImageWhiteBalance = ImageWhiteBalance.Sunny;
            ImageResolution = ImageResolution.Res1920_1920;
            MinMaxFilter = new RangeFilter(0, 100, false, false);
        }

        /// <summary>
        /// The value is written to the active setting. When Standard is active it is copied to
        /// Custom, and when Custom is active it is copied to Standard, so those two stay in step. A
        /// Detail setting changes alone. For example, with Custom active, setting Survey updates
        /// Custom and Standard but not Detail.
        /// </summary>
        public TaskType TaskType
        {
            get { return CurrentScanSetting.TaskType; }
            set
            {
                if (CurrentScanSetting.TaskType == value)
                {
                    return;
                }

                CurrentScanSetting.TaskType = value;
                switch (ActiveScanSetting)
                {
                    case ScanSettingType.Standard:
                        CustomScanSetting.TaskType = value;
                        break;
                    case ScanSettingType.Custom:
                        StandardScanSetting.TaskType = value;
                        break;
                }
                OnPropertyChanged("TaskType");
            }
        }

        /// <summary>
        /// Decides which bounds GetWindow and SetFieldOfView use. Assigning the current value
        /// raises no event.
        /// </summary>
        [DataMember]
        public FieldOfViewType FieldOfViewType
        {
            get { return _fieldOfViewType; }
            set
            {
                if (_fieldOfViewType == value)
                {
                    return;
                }
                _fieldOfViewType = value;
                OnPropertyChanged("FieldOfViewType");
            }
        }

        [DataMember]
        public double CustomLeft
        {
            get { return _customLeft; }
            set
            {
                // Changes below AngleResolution are dropped without an event. For example, moving
                // from 1.0 to 1.0 + 1e-6 radian keeps 1.0.
                if (Math.Abs(value - _customLeft) < AngleResolution)
                {
                    return;
                }
                _customLeft = value;
                OnPropertyChanged(CustomLeftPropertyName);
            }
        }

        [DataMember]
        public double CustomRight
        {
            get { return _customRight; }
            set
            {
                // Unlike CustomLeft, this setter and the other bound setters below have no
                // equality check, so every assignment raises PropertyChanged.
                _customRight = value;
                OnPropertyChanged(CustomRightPropertyName);
            }
        }

        [DataMember]
        public double CustomTop
        {
            get { return _customTop; }
            set
            {
                _customTop = value;
                OnPropertyChanged("CustomTop");
            }
        }

        [DataMember]
        public double CustomBottom
        {
            get { return _customBottom; }
            set
            {
                _customBottom = value;
                OnPropertyChanged("CustomBottom");
            }
        }

        [DataMember]
        public double TargetAllTop
        {
            get { return _targetAllTop; }
            set
            {
                _targetAllTop = value;
                OnPropertyChanged("TargetAllTop");
            }
        }

        [DataMember]
        public double TargetAllBottom
        {
            get { return _targetAllBottom; }
            set
            {
                _targetAllBottom = value;
                OnPropertyChanged("TargetAllBottom");
            }
        }

        /// <summary>
        /// Equals, GetHashCode and CloneT call methods on this filter, so they expect it to be
        /// non-null. The constructor supplies one.
        /// </summary>
        [DataMember]
        public RangeFilter MinMaxFilter
        {
            get { return _minMaxFilter; }
            set
            {
                _minMaxFilter = value;
                OnPropertyChanged("MinMaxFilter");
            }
        }

        [DataMember]
        public ImageWhiteBalance ImageWhiteBalance
        {
            get { return _imageWhiteBalance; }
            set
            {
                _imageWhiteBalance = value;
                OnPropertyChanged("ImageWhiteBalance");
            }
        }

        [DataMember]
        public CameraSetting CameraSettingInternal
        {
            get { return _cameraSettingInternal; }
            set
            {
                // object.Equals handles a null on either side and otherwise defers to
                // CameraSetting's own Equals. An equal value therefore raises no event.
                if (object.Equals(value, _cameraSettingInternal))
                {
                    return;
                }
                _cameraSettingInternal = value;
                OnPropertyChanged(CameraSettingInternalPropertyName);
            }
        }

        [DataMember]
        public CameraSetting CameraSettingExternal
        {
            get { return _cameraSettingExternal; }
            set
            {
                if (object.Equals(value, _cameraSettingExternal))
                {
                    return;
                }
                _cameraSettingExternal = value;
                OnPropertyChanged(CameraSettingExternalPropertyName);
            }
        }

        [DataMember]
        public ImageResolution ImageResolution
        {
            get { return _imageResolution; }
            set
            {
                _imageResolution = value;
                OnPropertyChanged("ImageResolution");
            }
        }

        [DataMember]
        public CameraType CameraType
        {
            get { return _cameraType; }
            set
            {
                _cameraType = value;
                OnPropertyChanged("CameraType");
            }
        }

        /// <summary>
        /// Reads only the standard setting but writes both standard and custom. The early return
        /// needs both to match already. For example, with Standard=A and Custom=B, assigning A
        /// still runs and sets Custom to A.
        /// </summary>
        public RangeScanMode OverviewRangeScanMode
        {
            get { return StandardScanSetting.RangeScanMode; }
            set
            {
                if (value == StandardScanSetting.RangeScanMode && value == CustomScanSetting.RangeScanMode)
                {
                    return;
                }

                StandardScanSetting.RangeScanMode = value;
                CustomScanSetting.RangeScanMode = value;
                OnPropertyChanged("OverviewRangeScanMode");
            }
        }

        public RangeScanMode DetailRangeScanMode
        {
            get { return DetailScanSetting.RangeScanMode; }
            set
            {
                // Only the detail setting is affected. It is kept independent of the overview
                // mode.
                if (value == DetailScanSetting.RangeScanMode)
                {
                    return;
                }

                DetailScanSetting.RangeScanMode = value;
                OnPropertyChanged("DetailRangeScanMode");
            }
        }

        [DataMember]
        public ScanSettingType ActiveScanSetting
        {
            get { return _activeScanSetting; }
            set
            {
                if (_activeScanSetting == value)
                {
                    return;
                }
                _activeScanSetting = value;
                OnPropertyChanged(ActiveScanSettingPropertyName);
            }
        }

        [DataMember]
        public ScanSetting StandardScanSetting
        {
            get
            {
                // When the field is null, each read returns a separate new ScanSetting that is
                // neither stored nor subscribed. This can happen after deserialization when the
                // member was absent.
                return _standardScanSetting??new ScanSetting();
            }
            private set
            {
                // The handler is moved from the old instance to the new one, so a replaced setting
                // stops raising events here. Passing null fails with NullReferenceException at the
                // subscription.
                if (_standardScanSetting != null) _standardScanSetting.SettingsChanged -= StandardScanSettingOnSettingsChanged;
                _standardScanSetting = value;
                _standardScanSetting.SettingsChanged += StandardScanSettingOnSettingsChanged;
            }
        }

        private void StandardScanSettingOnSettingsChanged()
        {
            // Re-raises a change inside the standard setting under this object's property name, so
            // bindings on StandardScanSetting refresh.
            OnPropertyChanged("StandardScanSetting");
        }

        [DataMember]
        public ScanSetting CustomScanSetting
        {
            get
            {
                return _customScanSetting??new ScanSetting();
            }
            private set
            {
                if (_customScanSetting != null) _customScanSetting.SettingsChanged -= CustomScanSettingOnSettingsChanged;
                _customScanSetting = value;
                _customScanSetting.SettingsChanged += CustomScanSettingOnSettingsChanged;
            }
        }

        private void CustomScanSettingOnSettingsChanged()
        {
            // Forwards changes inside the custom setting as a CustomScanSetting property change.
            OnPropertyChanged("CustomScanSetting");
        }

        [DataMember]
        public ScanSetting DetailScanSetting
        {
            get
            {
                return _detailScanSetting??new ScanSetting();
            }
            private set
            {
                if (_detailScanSetting != null) _detailScanSetting.SettingsChanged -= DetailScanSettingOnSettingsChanged;
                _detailScanSetting = value;
                _detailScanSetting.SettingsChanged += DetailScanSettingOnSettingsChanged;
            }
        }

        private void DetailScanSettingOnSettingsChanged()
        {
            // Forwards changes inside the detail setting as a DetailScanSetting property change.
            OnPropertyChanged("DetailScanSetting");
        }

        public ScanSetting CurrentScanSetting
        {
            // Resolved on every read, so it follows ActiveScanSetting without caching.
            get { return GetScanSetting(ActiveScanSetting); }
        }

        public ScanSetting GetScanSetting(ScanSettingType scanSettingType)
        {
            switch (scanSettingType)
            {
                case ScanSettingType.Custom:
                    return CustomScanSetting;
                case ScanSettingType.Detail:
                    return DetailScanSetting;
                case ScanSettingType.Standard:
                    return StandardScanSetting;
                default:
                    // Reached only for a value outside the three named members, such as an integer
                    // cast to ScanSettingType.
                    throw new InvalidEnumArgumentException("ScanSettingType");
            }
        }

        /// <summary>
        /// TargetAll always yields a full turn starting at the given azimuth, for example currentAz
        /// 1 gives left 1 and right 1+2π, together with the TargetAll elevation limits. Custom uses
        /// the stored custom bounds. Any other mode leaves all four values at 0.
        /// </summary>
        public HxWindow GetWindow(double currentAz = 0)
        {
            double bottom = 0;
            double top = 0;
            double currentAzimuth = 0;
            double rightAzimuth = 0;
            switch (FieldOfViewType)
            {
                case FieldOfViewType.TargetAll:
                    currentAzimuth = currentAz;
                    rightAzimuth = currentAzimuth + (2*Math.PI);
                    bottom = TargetAllBottom;
                    top = TargetAllTop;
                    break;
                case FieldOfViewType.Custom:
                    currentAzimuth = CustomLeft;
                    // Equal left and right are read as a full circle rather than an empty window.
                    // For example, left 1 and right 1 give right 1+2π. With the defaults, left 0
                    // and right 2π differ by 2π, so right stays 2π.
                    if(Math.Abs(CustomRight-CustomLeft)< AngleResolution)
                    {
                        rightAzimuth = CustomLeft + 2 * Math.PI;
                    }
                    else
                    {
                        rightAzimuth = CustomRight;
                    }
                    bottom = CustomBottom;
                    top = CustomTop;
                    break;
            }
            
            // FromLTRB takes left, top, right, bottom, so top comes before the right azimuth.
            return HxWindow.FromLTRB(currentAzimuth, top, rightAzimuth, bottom);
        }

        /// <summary>
        /// In TargetAll mode, only top and bottom are kept and the azimuths are discarded. In
        /// Custom mode, all four bounds are stored. Any other mode stores nothing but still logs.
        /// </summary>
        internal void SetFieldOfView(HxWindow window)
        {
            double left;
            double right;
            double top;
            double bottom;
            // Convert possible negative values to "real" angles
            left = Angle.FromRadian(window.Left).UnsignedCircle.Radian;
            right = Angle.FromRadian(window.Right).UnsignedCircle.Radian;
            top = window.Top;
            bottom = window.Bottom;

            switch (FieldOfViewType)
            {
                case FieldOfViewType.Custom:
                    {
                        SetCustomFieldOfView(left, right, top, bottom);
                    }
                    break;
                case FieldOfViewType.TargetAll:
                    {
                        SetTargetAllFieldOfView(top, bottom);
                    }
                    break;
            }

            // Logs the normalized azimuths even in TargetAll mode, where they were not stored.
            Tracer.TraceEvent(TraceEventType.Information, 0, "Scan Window Stretched to Left:{0} Right:{1} Top:{2} Bottom:{3} DeltaAzimuth:{4} DeltaElevation:{5}", left, right, top, bottom, window.DeltaAz, window.DeltaEl);
        }

        /// <summary>
        /// Writes the fields directly and raises a separate event for each, bypassing the property
        /// setters.
        /// </summary>
        private void SetTargetAllFieldOfView(double top, double bottom)
        {
            _targetAllTop = top;
            OnPropertyChanged("TargetAllTop");
            _targetAllBottom = bottom;
            OnPropertyChanged("TargetAllBottom");
        }

        /// <summary>
        /// Stores the angles exactly as given, with no normalization or tolerance check. The mode
        /// is set through the field, so only a single CustomFieldOfView event is raised; there are
        /// no individual FieldOfViewType or CustomLeft events.
        /// </summary>
        public void SetCustomFieldOfView(double left, double right, double top, double bottom)
        {
            _fieldOfViewType = FieldOfViewType.Custom;
            ChangeCustomFieldOfView(left, right, top, bottom);
            OnPropertyChanged("CustomFieldOfView");
        }

        /// <summary>
        /// Writes all four bounds at once with no notification. Callers decide which event to
        /// raise.
        /// </summary>
        private void ChangeCustomFieldOfView(double left, double right, double top, double bottom)
        {
            _customLeft = left;
            _customRight = right;
            _customTop = top;
            _customBottom = bottom;
        }

        /// <summary>
        /// Normalizes the azimuths like SetFieldOfView and switches to Custom, but raises no
        /// PropertyChanged at all. The trace reads the properties after they are written, so it
        /// shows the stored values.
        /// </summary>
        public void SetCustomWindow(HxWindow wnd)
        {
            _fieldOfViewType = FieldOfViewType.Custom;
            ChangeCustomFieldOfView(Angle.FromRadian(wnd.Left).UnsignedCircle.Radian, Angle.FromRadian(wnd.Right).UnsignedCircle.Radian, wnd.Top, wnd.Bottom);
            Tracer.TraceEvent(TraceEventType.Information, 0, "Scan Window Stretched to Left:{0} Right:{1} Top:{2} Bottom:{3} DeltaAzimuth:{4} DeltaElevation:{5}", CustomLeft, CustomRight, CustomTop, CustomBottom, wnd.DeltaAz, wnd.DeltaEl);
        }

        public const double BottomLimit = -0.9599310885968813;
        /// <summary>
        /// The elevation limits are in radians; TopLimit is π/2. The constructor and the field
        /// initializers below use them as the default bounds.
        /// </summary>
        public const double TopLimit = 0.5 * Math.PI;
        private ScanSetting _customScanSetting;
        private ScanSetting _detailScanSetting;
        private ScanSetting _standardScanSetting;
        private ScanSettingType _activeScanSetting;
        private double _targetAllTop = TopLimit;
        private double _targetAllBottom = BottomLimit;

        public const string CustomLeftPropertyName = "CustomLeft";
        public const string CustomRightPropertyName = "CustomRight";
        public const string CameraSettingInternalPropertyName = "CameraSettingInternal";
        public const string CameraSettingExternalPropertyName = "CameraSettingExternal";
        public const string ActiveScanSettingPropertyName = "ActiveScanSetting";


        private FieldOfViewType _fieldOfViewType;
        private double _customLeft;
        private double _customRight;
        private double _customTop;
        private double _customBottom;
        private RangeFilter _minMaxFilter;
        private ImageWhiteBalance _imageWhiteBalance;
        private CameraSetting _cameraSettingInternal;
        private CameraSetting _cameraSettingExternal;
        private ImageResolution _imageResolution;
        private CameraType _cameraType;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each call uses the current subscriber list, with this instance as the sender.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// The doubles are compared exactly, so bounds that differ by less than AngleResolution are
        /// unequal here even though the CustomLeft setter would treat them as the same. The static
        /// Equals used for the three ScanSettings treats two nulls as equal.
        /// </summary>
        public bool Equals(ScanParameter other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return _activeScanSetting == other._activeScanSetting && 
                   _fieldOfViewType == other._fieldOfViewType && 
                   _customLeft.Equals(other._customLeft) && 
                   _customRight.Equals(other._customRight) && 
                   _customTop.Equals(other._customTop) && 
                   _customBottom.Equals(other._customBottom) && 
                   _targetAllTop.Equals(other._targetAllTop) && 
                   _targetAllBottom.Equals(other._targetAllBottom) && 
                   _minMaxFilter.Equals(other._minMaxFilter) && 
                   _imageWhiteBalance == other._imageWhiteBalance && 
                   _cameraSettingInternal.Equals(other._cameraSettingInternal) && 
                   _cameraSettingExternal.Equals(other._cameraSettingExternal) && 
                   _imageResolution == other._imageResolution && 
                   _cameraType == other._cameraType && 
                   Equals(_standardScanSetting, other._standardScanSetting) && 
                   Equals(_customScanSetting, other._customScanSetting) && 
                   Equals(_detailScanSetting, other._detailScanSetting);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact same runtime type, so an instance of a derived class never equals
            // a base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ScanParameter)obj);
        }

        /// <summary>
        /// Each field is folded in as hash*397 XOR field. Wrapping overflow is allowed by
        /// unchecked. _activeScanSetting is left out, which still keeps equal objects at equal
        /// hashes. The value changes whenever any included field changes, so an instance should not
        /// be modified while it is a key in a hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)_fieldOfViewType;
                hashCode = (hashCode * 397) ^ _customLeft.GetHashCode();
                hashCode = (hashCode * 397) ^ _customRight.GetHashCode();
                hashCode = (hashCode * 397) ^ _customTop.GetHashCode();
                hashCode = (hashCode * 397) ^ _customBottom.GetHashCode();
                hashCode = (hashCode * 397) ^ _targetAllTop.GetHashCode();
                hashCode = (hashCode * 397) ^ _targetAllBottom.GetHashCode();
                hashCode = (hashCode * 397) ^ _minMaxFilter.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)_imageWhiteBalance;
                hashCode = (hashCode * 397) ^ _cameraSettingInternal.GetHashCode();
                hashCode = (hashCode * 397) ^ _cameraSettingExternal.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)_imageResolution;
                hashCode = (hashCode * 397) ^ (int)_cameraType;
                hashCode = (hashCode * 397) ^ (_standardScanSetting != null ? _standardScanSetting.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_customScanSetting != null ? _customScanSetting.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (_detailScanSetting != null ? _detailScanSetting.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(ScanParameter left, ScanParameter right)
        {
            // The static object.Equals returns true for two nulls and false for one null, then
            // calls the overridden Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(ScanParameter left, ScanParameter right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// The object initializer runs after the constructor, overwriting its defaults. Most fields
        /// are written directly, so no events fire. The ScanSettings go through the private
        /// setters, so the clone's handlers attach to its own copies and the defaults created by
        /// the constructor are detached. PropertyChanged subscribers are not copied.
        /// </summary>
        public ScanParameter CloneT()
        {
            return new ScanParameter
                   {
                        _activeScanSetting = _activeScanSetting,
                        _customLeft = _customLeft,
                        _customRight = _customRight,
                        _customTop = _customTop,
                        _customBottom = _customBottom,
                        _targetAllTop = _targetAllTop,
                        _targetAllBottom = _targetAllBottom,
                        _fieldOfViewType = _fieldOfViewType,
                        _cameraSettingInternal = _cameraSettingInternal,
                        _cameraSettingExternal = _cameraSettingExternal,
                        _imageResolution = _imageResolution,
                        _cameraType = _cameraType,
                        _imageWhiteBalance = _imageWhiteBalance,
                        _minMaxFilter = _minMaxFilter.CloneT(),
                        StandardScanSetting = StandardScanSetting.CloneT(),
                        CustomScanSetting = CustomScanSetting.CloneT(),
                        DetailScanSetting = DetailScanSetting.CloneT(),
                   };
        }

        public object Clone()
        {
            // Satisfies ICloneable by returning the typed CloneT result as object.
            return CloneT();
        }
    }
#pragma warning restore

}
