/*
 * Stores an angle as a fixed-point integer where one full turn is 2^32 units, in a 64-bit value so
 * that angles spanning several turns keep their turn count. The factory methods scale input into
 * units. The properties scale units back, or wrap them into one signed or unsigned turn.
 * Arithmetic and comparison act on the raw units and never wrap.
 */
namespace Alrinor.Scanning
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.Serialization;

	[DataContract]
	public struct Angle
	{
		public static readonly Angle Zero;

		public static readonly Angle Pi;

		public static readonly Angle Accuracy;

		/// <summary>
		/// This is the only state and the only serialized member; 90 degrees is stored as
		/// 1073741824.
		/// </summary>
		[DataMember]
		private readonly long _encoding;

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Angle(long encoding)
		{
			_encoding = encoding;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Angle(Angle other)
		{
			_encoding = other._encoding;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Angle FromDegree(double degree)
		{
			// The cast truncates toward zero, so fractions of a unit are dropped, not rounded;
			// FromRadian does the same.
			return new Angle((long)(degree * (4294967296.0 / 360.0)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Angle FromDegreeMinSec(double degree, double arcMin, double arcSec)
		{
			// Every part must be non-negative, which also makes FromArcSec reject negative
			// seconds.
			if (degree < 0.0 || arcMin < 0.0 || arcSec < 0.0)
				throw new ArgumentException("Negative values are not allowed");
			return FromDegree(degree + arcMin * (1.0 / 60.0) + arcSec * (1.0 / 3600.0));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Angle FromArcSec(double arcSec)
		{
			return FromDegreeMinSec(0.0, 0.0, arcSec);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Angle FromRadian(double radian)
		{
			return new Angle((long)(radian * (4294967296.0 / (2.0 * Math.PI))));
		}

		public Angle SignedCircle
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return new Angle((long)(int)_encoding); }
		}

		public Angle UnsignedCircle
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return new Angle((long)(uint)_encoding); }
		}

		public Angle Modulo
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Wraps the magnitude and then restores the sign, so the result keeps the input's
				// sign and stays within one turn; -450 degrees (-5368709120) has magnitude
				// 5368709120, low bits 1073741824, result -90 degrees.
				long signMask = _encoding >> 63;
				long magnitude = (_encoding ^ signMask) - signMask;
				long wrapped = magnitude & uint.MaxValue;
				return new Angle((wrapped ^ signMask) - signMask);
			}
		}

		public int WrapCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Counts whole turns, truncated toward zero, so that the units equal WrapCount
				// times 2^32 plus Modulo; for -450 degrees, biased is -5368709121, the shift gives
				// -2, and subtracting the mask gives -1.
				long signMask = _encoding >> 63;
				long biased = _encoding + signMask;
				int turns = (int)(biased >> 32);
				return turns - (int)signMask;
			}
		}

		public double Radian
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _encoding * (2.0 * Math.PI / 4294967296.0); }
		}

		public double Degree
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return _encoding * (360.0 / 4294967296.0); }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DegreeMinSec(out double degree, out double arcMinunte, out double arcSecond)
		{
			double d1 = Degree;
			// Truncation toward zero makes every part of a negative angle zero or negative; 30.5
			// degrees yields 30, 30, 0.
			degree = Math.Truncate(d1);
			double d2 = (d1 - degree) * 60.0;
			arcMinunte = Math.Truncate(d2);
			arcSecond = (d2 - arcMinunte) * 60.0;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator ==(Angle a, Angle b)
		{
			return a._encoding == b._encoding;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator !=(Angle a, Angle b)
		{
			return a._encoding != b._encoding;
		}

		/// <summary>
		/// Compares raw units without wrapping, so 370 degrees is greater than 10 degrees.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator <(Angle a, Angle b)
		{
			return a._encoding < b._encoding;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator >(Angle a, Angle b)
		{
			return a._encoding > b._encoding;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator <=(Angle a, Angle b)
		{
			return a._encoding <= b._encoding;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool operator >=(Angle a, Angle b)
		{
			return a._encoding >= b._encoding;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Equals(Angle other)
		{
			return _encoding == other._encoding;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			return obj is Angle && Equals((Angle) obj);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override int GetHashCode()
		{
			return _encoding.GetHashCode();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Angle operator +(Angle a, Angle b)
		{
			return new Angle(a._encoding + b._encoding);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Angle operator -(Angle a, Angle b)
		{
			return new Angle(a._encoding - b._encoding);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Angle operator -(Angle a)
		{
			return new Angle(-a._encoding);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Angle operator *(Angle angle, double scalar)
		{
			// The product is truncated toward zero when it is cast back to units.
			return new Angle((long)(angle._encoding * scalar));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Angle operator *(double scalar, Angle angle)
		{
			return angle*scalar;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Angle operator /(Angle angle, double scalar)
		{
			return new Angle((long)(angle._encoding / scalar));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Angle Abs(Angle angle)
		{
			return new Angle(Math.Abs(angle._encoding));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			// Formatting uses the current culture.
			return string.Format("{0}", Radian);
		}

		static Angle()
		{
			Zero = new Angle(0L);
			// Pi is half a turn; Accuracy is one unit, about 8.38e-8 degrees.
			Pi = new Angle(0x80000000L);
			Accuracy = new Angle(1L);
		}
	}
}
