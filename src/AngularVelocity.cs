/*
 * Models a rotation rate as the Angle covered per second, together with its frequency in hertz and
 * its revolutions per minute. Both constructors and the private Velocity setter derive Hz as
 * degrees per second divided by 360 and Rpm as Hz times 60, so the three values stay in step. The
 * addition, subtraction and scalar operators return new instances built from Velocity and leave
 * their operands untouched. Comparisons, equality and hashing all rely on Velocity alone.
 */
using System;

namespace Alrinor.Scanning
{
	using System.Runtime.Serialization;

	[DataContract]
	public class AngularVelocity
	{
		private Angle _angularVelocity;
		private double _hz;
		private double _rpm;

		public AngularVelocity(Angle angularStep, TimeSpan duration)
		{
			// The step is divided by the duration in seconds to give an angle per second. For
			// example, 720° over 2 s gives 360°/s, so Hz is 360 / 360 = 1 and Rpm is 60.
			_angularVelocity = angularStep / duration.TotalSeconds;
			_hz = _angularVelocity.Degree / 360.0;
			_rpm = _hz * 60.0;
		}

		/// <summary>
		/// The angle is taken as covered in one second, so it becomes the velocity unchanged.
		/// </summary>
		public AngularVelocity(Angle angularStepPerSecond)
			:this(angularStepPerSecond, TimeSpan.FromSeconds(1))
		{}

		#region Operators

		public static bool operator <(AngularVelocity a, AngularVelocity b)
		{
			return a.Velocity < b.Velocity;
		}

		public static bool operator <=(AngularVelocity a, AngularVelocity b)
		{
			return a.Velocity <= b.Velocity;
		}

		public static bool operator >(AngularVelocity a, AngularVelocity b)
		{
			return a.Velocity > b.Velocity;
		}

		public static bool operator >=(AngularVelocity a, AngularVelocity b)
		{
			return a.Velocity >= b.Velocity;
		}

		public static AngularVelocity operator +(AngularVelocity a, AngularVelocity b)
		{
			return new AngularVelocity(a.Velocity + b.Velocity);
		}

		public static AngularVelocity operator -(AngularVelocity a, AngularVelocity b)
		{
			return new AngularVelocity(a.Velocity - b.Velocity);
		}

		public static AngularVelocity operator *(AngularVelocity a, double scalar)
		{
			return new AngularVelocity(a.Velocity * scalar);
		}

		public static AngularVelocity operator *(double scalar, AngularVelocity a)
		{
			return new AngularVelocity(a.Velocity * scalar);
		}

		public static AngularVelocity operator /(AngularVelocity a, double scalar)
		{
			return new AngularVelocity(a.Velocity / scalar);
		}

		/// <summary>
		/// Dividing two velocities gives a plain ratio of their frequencies rather than a new
		/// velocity. For example, 2 Hz / 0.5 Hz = 4.
		/// </summary>
		public static double operator /(AngularVelocity a, AngularVelocity b)
		{
			return a.Hz / b.Hz;
		}

		#endregion // Operators

		[DataMember]
		public Angle Velocity
		{
			get { return this._angularVelocity; }
			// Used by deserialization; Hz and Rpm are derived again as in the constructor.
			private set { this._angularVelocity = value; this._hz = value.Degree / 360.0; this._rpm = this._hz * 60.0; }
		}
		
		public double Rpm { get { return this._rpm; } }
		
		public double Hz { get { return this._hz; } }

		public static AngularVelocity FromDegree(double degree )
		{
			return new AngularVelocity(Angle.FromDegree(degree));
		}

		public static AngularVelocity FromHz(double frequency)
		{
			// Hertz are turned into degrees per second by multiplying by 360, so 0.5 Hz becomes
			// 180°/s and an Rpm of 30.
			return new AngularVelocity(Angle.FromDegree(frequency * 360.0));
		}

		#region Equality

		public bool Equals(AngularVelocity other)
		{
			return this.Velocity == other.Velocity;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			return obj is AngularVelocity && Equals((AngularVelocity) obj);
		}

		public override int GetHashCode()
		{
			// Hashes the same Velocity that Equals compares, so equal instances produce equal
			// hashes.
			return this.Velocity.GetHashCode();
		}

		#endregion // Equality

		#region Clone

		public virtual AngularVelocity Clone()
		{
			return new AngularVelocity(this.Velocity);
		}

		public override string ToString()
		{
			return string.Format("{0}/s", this.Velocity);
		}

		#endregion // Clone
	}
}
