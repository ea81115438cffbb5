/*
 * Describes a sampling resolution as an angle step paired with the linear spacing it gives at a
 * reference distance, kept related by tan(angle) = distanceStep / distance. Each constructor
 * derives the missing side, and a 10 m reference is used when only an angle is known. Equality,
 * hashing and comparisons use only the angle step, and a smaller step ranks as the greater
 * resolution.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning
{
    
    [DataContract]
	public class AngularResolution
	{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AngularResolution(Distance distanceStep, Distance distance)
        {
            DistanceStep = distanceStep;
            Distance = distance;
            // Atan2 of spacing over distance: 0.1 m at 10 m gives atan(0.01), about 0.01 rad.
            AngleStep = Angle.FromRadian(Math.Atan2(distanceStep.Meters, distance.Meters));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AngularResolution(Angle angleRange, int numPoints)
		{
            // The points span numPoints - 1 gaps, so a 90 degree range over 91 points gives a 1
            // degree step.
            AngleStep = angleRange / (double)(numPoints - 1);
		    Distance = Distance.FromMeters(10);
            // A 1 degree step at the 10 m reference gives about 0.175 m of spacing.
            DistanceStep = (Math.Tan(AngleStep.Radian) * Distance);
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AngularResolution(Angle angleStep)
        {
            AngleStep = angleStep;
            Distance = Distance.FromMeters(10);
            DistanceStep = (Math.Tan(AngleStep.Radian) * Distance);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AngularResolution(AngularResolution other)
        {
            AngleStep = other.AngleStep;
            Distance = other.Distance;
            DistanceStep = other.DistanceStep;
        }

        [DataMember]
        public Angle AngleStep{ [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        [DataMember]
        public Distance DistanceStep { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        [DataMember]
        public Distance Distance { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AngularResolution ReprojectDistance(Distance distance)
        {
            // Scaling the spacing by the distance ratio keeps the angle unchanged: 0.1 m at 10 m
            // becomes 0.2 m at 20 m.
            return new AngularResolution(DistanceStep * (distance.Meters / Distance.Meters), distance);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator <(AngularResolution a, AngularResolution b)
        {
            // A larger angle step means coarser sampling, so a ranks below b when its step is
            // larger.
            return ((a.AngleStep) > (b.AngleStep));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator <=(AngularResolution a, AngularResolution b)
        {
            return ((a.AngleStep) >= (b.AngleStep));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator >(AngularResolution a, AngularResolution b)
        {
            return ((a.AngleStep) < (b.AngleStep));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator >=(AngularResolution a, AngularResolution b)
        {
            return ((a.AngleStep) <= (b.AngleStep));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(AngularResolution other)
        {
            // The reference distance is ignored, so the same angle at different distances counts
            // as equal.
            return AngleStep == other.AngleStep;
        }

        #region Object

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(Object obj)
        {
            if (object.ReferenceEquals(null, obj))
            {
                return false;
            }
            return obj is AngularResolution && Equals((AngularResolution)obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            return AngleStep.GetHashCode();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual AngularResolution Clone()
        {
            return new AngularResolution(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Shows the spacing and its reference distance joined by @, not the angle step.
            return String.Format("{0}@{1}", DistanceStep, Distance);
        }

        #endregion
	}
}
