/*
 * Holds six serializable double values: easting, northing and height components matching
 * Coordinate's axes, plus kappa, omega and phi. All are set once in the constructor and are
 * read-only from outside.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    [DataContract]
    public class Sigma
    {
        /// <summary>
        /// Kappa, omega and phi default to 0.0, so new Sigma(a, b, c) sets only the three axis
        /// values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Sigma(Double easting, Double northing, Double height, Double kappa = 0.0d, Double omega = 0.0d, Double phi = 0.0d)
        {
            this.Northing = northing;
            this.Easting = easting;
            this.Height = height;
            this.Kappa = kappa;
            this.Omega = omega;
            this.Phi = phi;
        }

        [DataMember]
        public Double Northing { get; private set; }

        [DataMember]
        public Double Easting { get; private set; }

        [DataMember]
        public Double Height { get; private set; }

        [DataMember]
        public Double Kappa { get; private set; }

        [DataMember]
        public Double Omega { get; private set; }

        [DataMember]
        public Double Phi { get; private set; }
    }
}
