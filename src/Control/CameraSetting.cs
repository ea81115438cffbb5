/*
 * Holds one camera exposure configuration as a value: exposure time, exposure type, imaging mode
 * and face, each serialized as a DataContract member. Setters are private, so the Set methods are
 * the only way to change a setting, and each returns a new copy with one field replaced while the
 * original is left as it was. Equality compares all four fields.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Control
{
    [DataContract]
    public struct CameraSetting : IEquatable<CameraSetting>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CameraSetting(TimeSpan exposureTime, ImageExposureType exposureType, ImagingMode imagingMode, Face face)
            : this()
        {
            // Chaining to this() zero-initializes the struct first, which is what allows the
            // auto-property setters to be called inside the constructor.
            ExposureTime = exposureTime;
            ExposureType = exposureType;
            ImagingMode = imagingMode;
            Face = face;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CameraSetting(TimeSpan exposureTime, ImagingMode imagingMode)
            : this()
        {
            ExposureTime = exposureTime;
            this.ExposureType = ExposureTime.Ticks == 0 ? ImageExposureType.Auto : ImageExposureType.SemiAuto;
            ImagingMode = imagingMode;
            Face = Face.I;
        }

        /// <summary>
        /// Returns a copy with only the exposure type replaced; the receiver keeps its old value,
        /// as with the other Set methods.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CameraSetting SetType(ImageExposureType exposureType)
        {
            return new CameraSetting(ExposureTime, exposureType, ImagingMode, Face);
        }

        /// <summary>
        /// Equals what the short constructor yields for a zero time with ImagingMode.Normal; a new
        /// value is built on every read.
        /// </summary>
        public static CameraSetting AutoMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new CameraSetting(TimeSpan.Zero, ImageExposureType.Auto, ImagingMode.Normal, Face.I); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CameraSetting SetTime(TimeSpan exposureTime)
        {
            return new CameraSetting(exposureTime, ExposureType, ImagingMode, Face);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CameraSetting SetImagingMode(ImagingMode hDRImaging)
        {
            return new CameraSetting(ExposureTime, ExposureType, hDRImaging, Face);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CameraSetting SetFace(Face face)
        {
            return new CameraSetting(ExposureTime, ExposureType, ImagingMode, face);
        }

        [DataMember]
        public ImageExposureType ExposureType { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public TimeSpan ExposureTime { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public ImagingMode ImagingMode { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public Face Face { get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// XORs the hashes of this instance's own four fields, so settings that are equal under
        /// Equals hash alike; the result does not depend on the parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(CameraSetting obj)
        {
            return ExposureTime.GetHashCode() ^ ExposureType.GetHashCode() ^ ImagingMode.GetHashCode() ^ Face.GetHashCode();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(CameraSetting other)
        {
            return ExposureTime.Equals(other.ExposureTime) && ExposureType.Equals(other.ExposureType) &&
                ImagingMode.Equals(other.ImagingMode) && Face.Equals(other.Face);
        }

        /// <summary>
        /// Shows only exposure type and time, so settings that differ only in imaging mode or face
        /// print the same text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return string.Format("{{T:{0}, E: {1}}}", ExposureType, ExposureTime);
        }
    }
}
