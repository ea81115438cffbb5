/*
 * Holds one fitted target as a serializable record of a center point, a normal vector, a distance
 * and an orientation angle. The constructor sets all four values together, and nothing outside the
 * class can change them afterwards, because every setter is private.
 */
namespace Alrinor.Scanning.Data
{
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class TargetFit
    {
                /// <summary>
                /// No checks are made, so whatever values are passed, including defaults, are
                /// stored exactly as given.
                /// </summary>
                [MethodImpl(MethodImplOptions.NoInlining)]
        public TargetFit(SensorVector center, SensorVector normal, Distance distance, Angle orientation)
        {
            this.Center = center;
            this.Normal = normal;
            this.Distance = distance;
            this.Orientation = orientation;
        }
        
        /// <summary>
        /// Each property is a data member, so the data contract serializer writes it out and can
        /// fill it through the private setter when reading back.
        /// </summary>
        [DataMember]
        public SensorVector Center
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        [DataMember]
        public SensorVector Normal
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
        
        [DataMember]
        public Distance Distance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        [DataMember]
        public Angle Orientation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

    }
}
