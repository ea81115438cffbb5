/*
 * Stores a temperature as a whole number of millionths of a degree Celsius, so comparisons and
 * sums are exact integer operations. It also describes a sensor direction as azimuth and elevation
 * in radians whose equality and hash use single precision. Both are data contracts: Temperature
 * serializes only its integer and SensorDirection its two angles.
 */
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning
{
    [DataContract]
    public struct Temperature
    {
        /// <summary>
        /// One unit of the encoding, 1e-6 °C, is the smallest step a Temperature can hold.
        /// </summary>
        public static readonly Temperature Accuracy = new Temperature{_encoding = 1};

        /// <summary>
        /// Millionths of a degree, so 21.5 °C is stored as 21500000.
        /// </summary>
        [DataMember] private int _encoding;

        public static Temperature FromCelsius(double celsius)
        {
            // The product is rounded to the nearest unit before the cast, so a product landing just
            // below a whole number keeps that whole number. The int range limits values to about ±2147 °C.
            return new Temperature{_encoding = (int)System.Math.Round(1e6 * celsius)};
        }

        /// <summary>
        /// Scales the stored integer back, so 21500000 reads as 21.5.
        /// </summary>
        public double Celsius { [MethodImpl(MethodImplOptions.NoInlining)]get { return _encoding * 1e-6; } }

        public static bool operator ==(Temperature a, Temperature b) { return a._encoding == b._encoding; }
        public static bool operator !=(Temperature a, Temperature b) { return a._encoding != b._encoding; }
        public static bool operator <(Temperature a, Temperature b) { return a._encoding < b._encoding; }
        public static bool operator <=(Temperature a, Temperature b) { return a._encoding <= b._encoding; }
        public static bool operator >(Temperature a, Temperature b) { return a._encoding > b._encoding; }
        public static bool operator >=(Temperature a, Temperature b) { return a._encoding >= b._encoding; }
        /// <summary>
        /// Sums and differences work directly on the integers, so 0.1 °C + 0.2 °C gives exactly
        /// 300000 units without floating-point drift.
        /// </summary>
        public static Temperature operator +(Temperature a, Temperature b) { return new Temperature{_encoding = a._encoding + b._encoding}; }
        public static Temperature operator -(Temperature a, Temperature b) { return new Temperature{_encoding = a._encoding - b._encoding}; }
        public static Temperature operator -(Temperature a) { return new Temperature{_encoding = -a._encoding}; }
        public override string ToString() { return string.Format("{0}°C", Celsius);}

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool Equals(Temperature other) { return _encoding == other._encoding; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is Temperature && Equals((Temperature) obj);
        }

        public override int GetHashCode() { return base.GetHashCode(); }
    }

    [DataContract]
    public class SensorDirection
    {
        /// <summary>
        /// Casting to object keeps the null checks from calling this operator again; two nulls are
        /// equal, and one null is not.
        /// </summary>
        public static bool operator ==(SensorDirection a, SensorDirection b)
        {
            var aNull = (object)a == null;
            var bNull = (object)b == null;
            if (aNull || bNull)
                return aNull == bNull;

            // Both sides are narrowed to float first, so directions that differ only beyond single
            // precision compare equal.
            return (float) a.Az == (float) b.Az && (float) a.El == (float) b.El;
        }

        public static bool operator !=(SensorDirection a, SensorDirection b) { return !(a == b); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SensorDirection(double az, double el)
        {
			// Angles are first converted to signed radians and then split by
			// SeparateFaceFromDirection; its two results become the stored azimuth and elevation.
			var faceSeparateAngle = Mathematics.AngleFunctions.SeparateFaceFromDirection(AngleHelper.ConvertToSignedRadian(az), AngleHelper.ConvertToSignedRadian(el));
			Az = faceSeparateAngle.Item1;
			El = faceSeparateAngle.Item2;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SensorDirection(Angle az, Angle el)
		{
			var faceSeparateAngle = Mathematics.AngleFunctions.SeparateFaceFromDirection(az.SignedCircle.Radian, el.SignedCircle.Radian);
			Az = faceSeparateAngle.Item1;
			El = faceSeparateAngle.Item2;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
        public SensorDirection()
        {
            Az = 0.0;
            El = 0.0;
        }

        [DataMember]
        public double Az { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public double El { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool Equals(SensorDirection other) {
            return (float) Az == (float) other.Az && (float) El == (float) other.El;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requiring an exact type match keeps instances of a derived class from comparing
            // equal to a plain SensorDirection.
            if (obj.GetType() != GetType()) return false;
            return Equals((SensorDirection) obj);
        }

        public override int GetHashCode()
        {
            // Hashes the float-narrowed values, matching the float comparison in Equals so that
            // equal directions hash alike; the factor 397 mixes the azimuth before the XOR.
            unchecked { return (((float) Az).GetHashCode() * 397) ^ ((float) El).GetHashCode(); }
        }

        /// <summary>
        /// Stored radians are turned back into Angle values for display on the signed circle.
        /// </summary>
        public override string ToString() { return string.Format("AzSen:{0} ElSen:{1}", Angle.FromRadian(Az).SignedCircle, Angle.FromRadian(El).SignedCircle); }
    }
}
