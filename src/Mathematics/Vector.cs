/*
 * A fixed-length vector: FromValues copies the caller's array, nothing writes to it later, and +
 * and - each build a new vector element by element.
 */
using System;

namespace Alrinor.Scanning.Mathematics
{
    /// <summary>
    /// A numeric column vector in double precision. The indexer is 1-based.
    /// </summary>
    public class Vector
    {
        private readonly double[] values;

        private Vector(double[] values)
        {
            this.values = values;
        }

        public static Vector FromValues(params double[] values)
        {
            return new Vector((double[])values.Clone());
        }

        public int Length { get { return values.Length; } }

        /// <summary>
        /// v[1] reads the first element; v[0] or v[Length + 1] fall outside the array and throw.
        /// </summary>
        public double this[int i] { get { return values[i - 1]; } }

        public static Vector operator +(Vector a, Vector b)
        {
            return Combine(a, b, 1);
        }

        public static Vector operator -(Vector a, Vector b)
        {
            return Combine(a, b, -1);
        }

        /// <summary>
        /// sign 1 adds and -1 subtracts, e.g. (1, 2) - (3, 5) gives (-2, -3); vectors of unequal
        /// length throw.
        /// </summary>
        private static Vector Combine(Vector a, Vector b, double sign)
        {
            if (a.Length != b.Length)
                throw new ArgumentException("Vectors differ in length.");
            var result = new double[a.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = a.values[i] + sign * b.values[i];
            return new Vector(result);
        }
    }
}
