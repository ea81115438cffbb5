using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Alrinor.Scanning.Mathematics;

namespace Alrinor.Scanning
{
    /// <summary>
    /// The <see cref="Vector"/> class defines a 3D vector that acts as data structure for various scanner functions.
    /// </summary>
    /// <remarks><para>
    ///     This class defines the X,Y,Z translation as well as direction and distance attributes.
    /// </para></remarks>
    [DataContract]
    public sealed class Vector
    {
        /// <summary>
        /// Default constructor, is required for deserializing a vector. 
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Vector()
        {
        }

        /// <summary>
        /// Gets the vector origin, i.e. whether this vector has been constructed
        /// in carthesian or polar coordinates.
        /// </summary>
        [DataMember]
        public DataOrigin VectorOrigin
        {
            // VectorOrigin records which constructor built the vector; ToString uses it to choose
            // between the cartesian and the polar form.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; 
        }

        /// <summary>
        /// Gets X coordinate in [m].
        /// </summary>
        [DataMember]
        public double X
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// Gets Y coordinate in [m].
        /// </summary>
        [DataMember]
        public double Y
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// Gets Z coordinate in [m].
        /// </summary>
        [DataMember]
        public double Z 
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
                
        /// <summary>
        /// Gets easting coordinate in [m], same as X.
        /// </summary>
        public double Easting
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return X; }
        }

        /// <summary>
        /// Gets northing coordinate in [m], same as Y. 
        /// <para>Acknowledges the fact that at least for all plumb bob and tilted plane survey procedures the northing axis is orthogonal to the gravity vector, for horizontal plane surveys north would rather be indebt to a local reference direction, zero if otherwise unspecified.</para>
        /// </summary>
        public double Northing
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Y; }
        }

        /// <summary>Gets height or depth coordinate in [m], same as Z. </summary>
        public double Height
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Z; }
        }

        /// <summary>
        /// Direction of the vector in spherical coordinates (azimutal angle and elevation angle above the X-Y plane). 
        /// </summary>
        [DataMember]
        public Direction Direction
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; 
        }

        /// <summary>
        /// Gets distance of vector in spherical coordinates (vector length in [m]).
        /// </summary>
        [DataMember]
        public double Distance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// Constructs a Vector from a X-Y-Z.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector FromXYZ(double x, double y, double z)
        {
            // The constructor is private and every setter is private, so a Vector cannot be
            // changed once a factory method has returned it.
            var result = new Vector();
            result.X = x;
            result.Y = y;
            result.Z = z;
            result.VectorOrigin = DataOrigin.Carthesian;
            // Azimuth is measured from +Y toward +X, which is the survey convention of clockwise
            // from north. For example, (0,1,0) gives 0 and (1,0,0) gives π/2.
            double az = Math.Atan2(x, y);
            // For (3,4,0) this gives a distance of 5, an elevation of 0 and an azimuth of
            // atan2(3,4) ≈ 0.6435 rad.
            result.Distance = Math.Sqrt(x * x + y * y + z * z);

            // For the zero vector, z/Distance would be 0/0 = NaN, so the elevation is forced to 0.
            // The azimuth is already 0 there, because Atan2(0,0) returns 0.
            double el = result.Distance == 0 ? 0 : Math.Asin(z / result.Distance);

            result.Direction = new Direction(az, el);
            return result;
        }

        /// <summary>
        /// Constructs a Vector from a easting, northing, height.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector FromEastingNorthingHeight(double easting, double northing, double height)
        {
            return FromXYZ(easting, northing, height);
        }

        /// <summary>
        /// Constructs a Vector from <see cref="Direction"/> and <see cref="Distance"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector FromDirDist(Direction dir, Distance dist)
        {
            return FromDirDist(dir, dist.Meters);
        }

        /// <summary>
        /// Constructs a Vector from a Direction and a Distance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector FromDirDist(Direction dir, double dist)
        {
            var result = new Vector();
            result.Direction = dir;
            result.Distance = dist;
            // Direction and Distance are stored exactly as given and are not normalised. A
            // negative dist or an out-of-range angle therefore survives in Direction and Distance,
            // even though X, Y and Z are computed from it.
            result.VectorOrigin = DataOrigin.Polar;

            // calculate XyPrj from the direction/distance information
            double len = Math.Cos(dir.El) * dist;
            result.Z = Math.Sin(dir.El) * dist;
            result.X = Math.Sin(dir.Az) * len;
            result.Y = Math.Cos(dir.Az) * len;
            return result;
        }

        /// <summary>
        /// Constructs a Vector from a azimutal angle, elevation angle and a distance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector FromAzElDist(double az, double el, double dist)
        {
            return FromDirDist(new Direction(az, el), dist);
        }
       
        /// <summary>
        /// Subtracts two vectors.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector operator -(Vector v1, Vector v2)
        {
            // Like addition, the result is rebuilt from X, Y and Z, so it is always Carthesian in
            // origin, whatever the origin of the operands.
            return FromXYZ(v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z);
        }

        /// <summary>
        /// Adds two vectors.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector operator +(Vector v1, Vector v2)
        {
            return FromXYZ(v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z);
        }

        /// <summary>
        /// Multiplies the distance of a vector.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector operator *(double r, Vector v)
        {
            // Scaling keeps the direction and multiplies only the length, so the result is Polar
            // in origin. A negative r gives a negative Distance with the same Direction; X, Y and
            // Z still point the opposite way.
            return FromDirDist(v.Direction, v.Distance * r);
        }

        /// <summary>
        /// Gets the horizontal distance of a vector.
        /// </summary>
        public double HorizontalDistance
        {
            // This is the length of the projection onto the X-Y plane and ignores Z. For (3,4,12),
            // it is 5 while Distance is 13.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return Math.Sqrt(X * X + Y * Y); }
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            // Two vectors with equal coordinates can print differently, depending on whether they
            // were built from cartesian or polar input.
            switch (this.VectorOrigin)
            {
                case DataOrigin.Carthesian:
                    return string.Format("XPrj: {0}, YPrj: {1}, ZPrj: {2}", X, Y, Z);
                case DataOrigin.Polar:
                    return string.Format("{0}, Dist: {1}", Direction, Distance);
                default:
                    return base.ToString();
            }
        }
    }

    /// <summary>
    /// Vector extension class.
    /// </summary>
    public static class VectorExtensions
    {
        /// <summary>
        /// Convert <see cref="Vector"/> to a mathematics vector.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Mathematics.Vector ToMathVector(this Vector vector)
        {
            // Only X, Y and Z are passed on; the origin, direction and distance are not carried
            // over.
            return Mathematics.Vector.FromValues(new[] { vector.X, vector.Y, vector.Z });
        }
    }
}
