/*
 * Represents a 3D point with easting, northing and height values, a Guid Id, an optional Sigma, a
 * creation time stamp and a setup-calculation flag. Callers create instances through the two
 * static factories, which assign a new Id and the local current time. After creation the point is
 * read-only from outside. Arithmetic operators combine points and Vector offsets into Vector
 * results, and equality depends on the Id alone.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    [DataContract]
    [DebuggerDisplay("Easting = {Easting}, Northing = {Northing}, Height = {Height} ({CoordinateType})")]
    public class Coordinate
    {
        /// <summary>
        /// Sets every property directly. Because it is internal, outside code must go through the
        /// factories, and those always pass false for the setup flag. Sigma may be null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Coordinate(Guid id, CoordinateType coordinateType, Double easting,  Double northing, Double height,
            Sigma sigma, Boolean isUsedForSetupCalculation, DateTime timeStamp)
        {
            this.Id = id;
            this.CoordinateType = coordinateType;
            this.Northing = northing;
            this.Easting = easting;
            this.Height = height;
            this.IsUsedForSetupCalculation = isUsedForSetupCalculation;
           
            this.TimeStamp = timeStamp;

            this.Sigma = sigma;
        }

        /// <summary>
        /// Maps x to Easting, y to Northing and z to Height, so FromXYZ(t, 1, 2, 3) gives E=1, N=2,
        /// H=3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Coordinate FromXYZ(CoordinateType coordinateType, Double x, double y, double z, Sigma sigma = null)
        {
            return new Coordinate(Guid.NewGuid(), coordinateType, x, y, z, sigma,
                false, DateTime.Now);
        }

        /// <summary>
        /// Each call makes a new Guid, so two calls with identical values return coordinates that
        /// are not Equal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Coordinate FromEastingNorthingHeight(CoordinateType coordinateType, Double easting, double northing, double height, Sigma sigma = null, string coordinateSystem = "", string projection = "")
        {
            return new Coordinate(Guid.NewGuid(), coordinateType, easting, northing, height, sigma,
                false, DateTime.Now);
        }

        /// <summary>
        /// This is the only value that Equals and GetHashCode look at.
        /// </summary>
        [DataMember]
        public Guid Id { get; private set; }

        /// <summary>
        /// Local time from DateTime.Now at creation, not UTC.
        /// </summary>
        [DataMember]
        public DateTime TimeStamp { get; private set; }

        [DataMember]
        public Boolean IsUsedForSetupCalculation { get; private set; }

        [DataMember]
        public Double Northing { get; private set; }

        [DataMember]
        public Double Easting { get; private set; }

        [DataMember]
        public Double Height { get; private set; }

        /// <summary>
        /// Null when a factory is called without a sigma.
        /// </summary>
        [DataMember]
        public Sigma Sigma { get; private set; }

        /// <summary>
        /// Keeps only the three axis values and drops Id, type, sigma and time stamp. A null
        /// coordinate throws NullReferenceException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static explicit operator Vector(Coordinate coordinate)
        {
            return Vector.FromEastingNorthingHeight(coordinate.Easting, coordinate.Northing, coordinate.Height);
        }


        [DataMember]
        public CoordinateType CoordinateType { get; private set; }


        /// <summary>
        /// The result is a Vector, not a Coordinate, so the moved position carries no Id or type.
        /// For example, (10,20,5) + (1,-2,0) gives (11,18,5).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector operator +(Coordinate c1, Vector v2)
        {
            return Vector.FromEastingNorthingHeight(
                c1.Easting + v2.Easting,
                c1.Northing + v2.Northing,
                c1.Height + v2.Height);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector operator -(Coordinate c1, Vector v2)
        {
            return Vector.FromEastingNorthingHeight(
                c1.Easting - v2.Easting,
                c1.Northing - v2.Northing,
                c1.Height - v2.Height);
        }

        /// <summary>
        /// Gives the offset from c2 to c1 on each axis: (10,5,2) - (4,1,1) gives (6,4,1).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector operator -(Coordinate c1, Coordinate c2)
        {
            return Vector.FromXYZ(
                c1.Easting - c2.Easting,
                c1.Northing - c2.Northing,
                c1.Height - c2.Height);
        }

        /// <summary>
        /// Only Id counts. A deserialized copy with the same Id equals the original, while two
        /// separately created points at the same spot do not. A null or non-Coordinate obj gives
        /// false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Boolean Equals(Object obj)
        {
            Coordinate coordinate = obj as Coordinate;


            if (coordinate == null)
            {
                return false;
            }

            return this.Id == coordinate.Id;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Int32 GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        /// <summary>
        /// Wraps each axis in Distance.FromMeters, so the text treats the values as meters. Type,
        /// sigma and Id are left out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override String ToString()
        {
           
            return String.Format("E:{0}, N:{1}, H:{2}", Distance.FromMeters(Easting), Distance.FromMeters(Northing), Distance.FromMeters(Height));
        }
    }
}
