/*
 * Represents a two-axis inclination reading: length and cross components in radians, the azimuth
 * the sensor faced, a status and a timestamp. The properties have private setters, so RotateBy
 * returns a new Tilt that turns the component pair by an angle and shifts the azimuth. RotateToAz
 * uses RotateBy to express the reading at a chosen azimuth. Equals builds on RotateToAz so that
 * readings taken at different orientations can still match. Two shared instances cover the
 * levelled and out-of-range cases.
 */
using System;
using System.Runtime;
using System.Runtime.Serialization;

namespace Alrinor.Scanning
{
    [DataContract]
    public class Tilt
    {


        public readonly static Tilt PerfectlyLevelled = new Tilt(Statuses.Ok, 0, 0, 0, 0);
        public readonly static Tilt OutOfRange = new Tilt(Statuses.OutOfMeasRange, 0, 0, 0, 0);

        public enum Statuses { Ok, OutOfMeasRange, Error }

        /// <summary>
        /// Each angle is wrapped to the signed circle before its radian value is stored. Every
        /// other constructor routes through this one, so all stored components are normalised the
        /// same way.
        /// </summary>
        public Tilt(Statuses status, long timeStamp, Angle length, Angle cross, Angle azimuth)
        {
            this.Azimuth = azimuth.SignedCircle.Radian;
            this.Length = length.SignedCircle.Radian;
            this.Cross = cross.SignedCircle.Radian;
            this.Status = status;
            this.TimeStamp = timeStamp;
        }

        public Tilt(Statuses status, long timeStamp, double length, double cross, double azimuth)
            : this(status, timeStamp, Angle.FromRadian(length), Angle.FromRadian(cross), Angle.FromRadian(azimuth))
        {
        }

        public Tilt(Tilt other)
            : this(other.Status, other.TimeStamp, other.Length, other.Cross, other.Azimuth)
        {
        }

        public bool Equals(Tilt other)
        {
            if (other == null)
                return false;

            bool statusEquals = this.Status == other.Status;
            if (!statusEquals) return false;

            // Rotating the other reading into this reading's azimuth lets readings taken at
            // different orientations be compared. After that, each component must agree to within
            // one arcsecond.
            Tilt otherRotated = other.RotateToAz(Angle.FromRadian(this.Azimuth));
            Angle scanningOffestGeneratorPrecision = Angle.FromArcSec(1);

            bool lengthEquals = Math.Abs(this.Length - otherRotated.Length) < scanningOffestGeneratorPrecision.Radian;
            bool crossEquals = Math.Abs(this.Cross - otherRotated.Cross) < scanningOffestGeneratorPrecision.Radian;

            return lengthEquals && crossEquals;
        }

        [DataMember]
        public long TimeStamp { get; private set; }
        [DataMember]
        public double Length { get; private set; }
        [DataMember]
        public double Cross { get; private set; }
        [DataMember]
        public double Azimuth { get; private set; }

        public Tilt RotateToAz(Angle azimuth)
        {
            Angle rotationAngle = -Angle.FromRadian(this.Azimuth) + azimuth;
            return this.RotateBy(rotationAngle);
        }

        public Tilt RotateBy(Angle azimuth)
        {
            double angle = azimuth.Radian;
            double cosAngle = Math.Cos(angle);
            double sinAngle = Math.Sin(angle);
            // Standard plane rotation of the (length, cross) pair. Rotating by 90° turns length
            // 0.0001, cross 0 into length about 0, cross 0.0001.
            double newLenCompValue = this.Length * cosAngle - this.Cross * sinAngle;
            double newCrossCompValue = this.Length * sinAngle + this.Cross * cosAngle;

            // Status and timestamp carry over unchanged. The new azimuth is the old one plus the
            // rotation, normalised again by the constructor.
            return new Tilt(this.Status, this.TimeStamp, newLenCompValue, newCrossCompValue, this.Azimuth + azimuth.Radian);
        }

        public double Norm
        {
            // Magnitude of the combined tilt, which rotation does not change; length 0.0003 and
            // cross 0.0004 give 0.0005.
            get { return Math.Sqrt(this.Length * this.Length + this.Cross * this.Cross); }
        }

        public bool Valid
        {
            get { return this.Status == Statuses.Ok; }
        }

        public bool OutOfMeasRange { get { return this.Status == Statuses.OutOfMeasRange; } }
        [DataMember]
        private Statuses Status { get; set; }

        public override string ToString()
        {
            return string.Format("{0} length={1}, cross={2} azOri={3}",
            this.Status,
            Angle.FromRadian(this.Length),
            Angle.FromRadian(this.Cross),
            Angle.FromRadian(this.Azimuth).UnsignedCircle);
        }
    }
}
