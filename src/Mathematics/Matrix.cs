/*
 * Holds a double-precision matrix as jagged rows, copied element by element from a rectangular
 * array, so no caller keeps a reference to its storage. RotationMatrixFromEulerAngles builds three
 * 3×3 rotations and multiplies them with the matrix product operator; Transpose gives the reverse
 * rotation. The matrix-vector product reads the Vector one-based. No member changes an instance,
 * so each operation returns a new matrix.
 */
using System;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Mathematics
{
    /// <summary>
    /// A matrix in double precision, rows by columns.
    /// </summary>
    [DataContract]
    public class Matrix
    {
        /// <summary>
        /// DataContractSerializer cannot handle rectangular arrays, so the serialized state is an
        /// array of rows.
        /// </summary>
        [DataMember]
        private readonly double[][] rows;

        private Matrix(double[,] values)
        {
            rows = new double[values.GetLength(0)][];
            for (int r = 0; r < rows.Length; r++)
            {
                rows[r] = new double[values.GetLength(1)];
                for (int c = 0; c < rows[r].Length; c++)
                    rows[r][c] = values[r, c];
            }
        }

        private int Rows { get { return rows.Length; } }

        /// <summary>
        /// With no rows the column count is taken as zero rather than reading rows[0].
        /// </summary>
        private int Columns { get { return rows.Length == 0 ? 0 : rows[0].Length; } }

        /// <summary>Zero-based element access.</summary>
        public double this[int row, int column] { get { return rows[row][column]; } }

        /// <summary>
        /// The rotation from the sensor frame to the project frame for the Euler angles
        /// (omega, phi, kappa): R = Rx(omega) · Ry(phi) · Rz(kappa). Kappa turns the azimuth
        /// (counted clockwise from +Y) by +kappa, as the untilted shortcut in Setup.Transform does:
        /// x' = x·cosκ + y·sinκ, y' = −x·sinκ + y·cosκ. The transpose maps back.
        /// </summary>
        public static Matrix RotationMatrixFromEulerAngles(Vector omegaPhiKappa)
        {
            // Vector indices are one-based: 1 is omega, 2 is phi, 3 is kappa.
            double o = omegaPhiKappa[1], p = omegaPhiKappa[2], k = omegaPhiKappa[3];
            var rx = new Matrix(new[,] { { 1, 0, 0 }, { 0, Math.Cos(o), -Math.Sin(o) }, { 0, Math.Sin(o), Math.Cos(o) } });
            var ry = new Matrix(new[,] { { Math.Cos(p), 0, Math.Sin(p) }, { 0, 1, 0 }, { -Math.Sin(p), 0, Math.Cos(p) } });
            var rz = new Matrix(new[,] { { Math.Cos(k), Math.Sin(k), 0 }, { -Math.Sin(k), Math.Cos(k), 0 }, { 0, 0, 1 } });
            // A vector meets rz first, then ry, then rx. Example: omega = phi = 0 and kappa = π/2
            // map (1, 0, 0) to (0, −1, 0), so an azimuth of π/2 becomes π.
            return rx * ry * rz;
        }

        public Matrix Transpose()
        {
            var result = new double[Columns, Rows];
            for (int r = 0; r < Rows; r++)
                for (int c = 0; c < Columns; c++)
                    result[c, r] = rows[r][c];
            return new Matrix(result);
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            if (a.Columns != b.Rows)
                throw new ArgumentException("Matrix sizes do not match.");
            var result = new double[a.Rows, b.Columns];
            for (int r = 0; r < a.Rows; r++)
                for (int c = 0; c < b.Columns; c++)
                    for (int i = 0; i < a.Columns; i++)
                        result[r, c] += a.rows[r][i] * b.rows[i][c];
            return new Matrix(result);
        }

        public static Vector operator *(Matrix a, Vector v)
        {
            if (a.Columns != v.Length)
                throw new ArgumentException("Matrix and vector sizes do not match.");
            var result = new double[a.Rows];
            for (int r = 0; r < a.Rows; r++)
                for (int i = 0; i < a.Columns; i++)
                    result[r] += a.rows[r][i] * v[i + 1];
            return Vector.FromValues(result);
        }

        public static explicit operator double[,](Matrix m)
        {
            var result = new double[m.Rows, m.Columns];
            for (int r = 0; r < m.Rows; r++)
                for (int c = 0; c < m.Columns; c++)
                    result[r, c] = m.rows[r][c];
            return result;
        }
    }
}
