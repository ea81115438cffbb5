/*
 * Immutable length stored as a whole number of nanometers in one long, so comparisons, equality
 * and hashing are exact integer operations. Factory methods scale a unit value to nanometers and
 * truncate, and the unit properties scale back to double. Arithmetic works on the raw count, and
 * scalar multiply and divide truncate toward zero after the double step.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning
{
    [DataContract]
    public struct Distance
    {
        /// <summary>
        /// This equals default(Distance), since both hold a zero count.
        /// </summary>
        public static readonly Distance Zero = new Distance(0);

        // Minimal step that a Distance object can represent
        public static readonly Distance Accuracy = new Distance(1);

        /// <summary>
        /// The serialized form is this raw nanometer count.
        /// </summary>
        [DataMember]
        readonly long _encoding;

        /// <summary>
        /// Private, so callers outside the struct must go through a unit conversion or copy another
        /// Distance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        Distance(long encoding)
        {
            _encoding = encoding;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Distance(Distance other)
        {
            _encoding = other._encoding;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Distance FromMeters(double meter)
        {
            // For example, 1.5 m becomes 1,500,000,000, and fractions below one nanometer are cut
            // off, so 1e-10 m becomes Zero. Lengths beyond about 9.2e9 m do not fit in the long.
            return new Distance((long)(meter * 1e9));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Distance FromMilliMeters(double millimeter)
        {
            // For example, 2.5 mm becomes 2,500,000 nanometers.
            return new Distance((long)(millimeter * 1e6));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Distance FromInches(double inches)
        {
            // One inch is 25.4 mm, which is 25,400,000 nanometers.
            return new Distance((long)(inches * 2.54e7));
        }
        
        public double Meters
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _encoding * 1e-9; }
        }

        /// <summary>
        /// The factor is 1e-9 divided by 0.3048, which converts nanometers straight to feet.
        /// </summary>
        public double Feet
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _encoding * 3.2808398950131233e-09; } // (0.3048 meter = 1.0 foot) 
        }

        /// <summary>
        /// The factor is 1e-9 divided by 0.0254, so 25,400,000 nanometers reads back as 1.0 inch up
        /// to double rounding.
        /// </summary>
        public double Inch
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _encoding * 3.937007874015748e-08; } // (0.0254 meter = 1.0 inch) 
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(Distance a, Distance b)
        {
            // Equality is exact, so values built from different units can differ by a nanometer of
            // truncation.
            return a._encoding == b._encoding;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(Distance a, Distance b)
        {
            return a._encoding != b._encoding;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator <(Distance a, Distance b)
        {
            return a._encoding < b._encoding;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator <=(Distance a, Distance b)
        {
            return a._encoding <= b._encoding;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator >(Distance a, Distance b)
        {
            return a._encoding > b._encoding;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator >=(Distance a, Distance b)
        {
            return a._encoding >= b._encoding;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(Distance other)
        {
            return _encoding == other._encoding;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            return obj is Distance && Equals((Distance)obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            return _encoding.GetHashCode();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Distance operator +(Distance a, Distance b)
        {
            return new Distance(a._encoding + b._encoding);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Distance operator -(Distance a, Distance b)
        {
            return new Distance(a._encoding - b._encoding);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Distance operator -(Distance a)
        {
            return new Distance(-a._encoding);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Distance operator *(Distance distance, double scalar)
        {
            // The product is computed in double and truncated, so 3 nm times 0.5 gives 1 nm.
            return new Distance((long)(distance._encoding * scalar));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Distance operator *(double scalar, Distance distance)
        {
            return distance * scalar;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Distance operator /(Distance distance, double scalar)
        {
            // This truncates the same way as multiply, so 7 nm divided by 2 gives 3 nm.
            return new Distance((long)(distance._encoding / scalar));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // UnitFormatter.MetricPrefix decides the scaling. When it returns a pair, Item1 is
            // printed with up to four decimals followed by Item2 and m; otherwise plain meters are
            // printed.
            var scalePrefix = UnitFormatter.MetricPrefix(Meters);
            if (scalePrefix != null)
            {
                return string.Format("{0:0.####}{1}m", scalePrefix.Item1, scalePrefix.Item2);
            }

            return string.Format("{0:0.####}m", Meters);
        }
    }
}
