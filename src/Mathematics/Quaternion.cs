/*
 * Turns a rotation matrix into its unit quaternion and exposes the result only as a four-element
 * array; instances come from FromRotationMatrix and never change.
 */
using System;

namespace Alrinor.Scanning.Mathematics
{
    /// <summary>
    /// A unit quaternion (w, x, y, z) of a rotation; converts to double[] in that order.
    /// </summary>
    public class Quaternion
    {
        private readonly double w, x, y, z;

        private Quaternion(double w, double x, double y, double z)
        {
            this.w = w; this.x = x; this.y = y; this.z = z;
        }

        /// <summary>The quaternion of a 3×3 rotation matrix, with w ≥ 0.</summary>
        public static Quaternion FromRotationMatrix(Matrix m)
        {
            double trace = m[0, 0] + m[1, 1] + m[2, 2];
            double w, x, y, z;
            if (trace > 0)
            {
                // With a positive trace w exceeds one half and s equals 4w; the identity gives
                // trace 3, s = 4, w = 1, x = y = z = 0.
                double s = 2 * Math.Sqrt(trace + 1);
                w = s / 4; x = (m[2, 1] - m[1, 2]) / s; y = (m[0, 2] - m[2, 0]) / s; z = (m[1, 0] - m[0, 1]) / s;
            }
            else if (m[0, 0] > m[1, 1] && m[0, 0] > m[2, 2])
            {
                // Otherwise s is built from the largest diagonal element, keeping it away from
                // zero; a half turn about X, diag(1, -1, -1), gives s = 4, x = 1, w = 0.
                double s = 2 * Math.Sqrt(1 + m[0, 0] - m[1, 1] - m[2, 2]);
                w = (m[2, 1] - m[1, 2]) / s; x = s / 4; y = (m[0, 1] + m[1, 0]) / s; z = (m[0, 2] + m[2, 0]) / s;
            }
            else if (m[1, 1] > m[2, 2])
            {
                double s = 2 * Math.Sqrt(1 + m[1, 1] - m[0, 0] - m[2, 2]);
                w = (m[0, 2] - m[2, 0]) / s; x = (m[0, 1] + m[1, 0]) / s; y = s / 4; z = (m[1, 2] + m[2, 1]) / s;
            }
            else
            {
                double s = 2 * Math.Sqrt(1 + m[2, 2] - m[0, 0] - m[1, 1]);
                w = (m[1, 0] - m[0, 1]) / s; x = (m[0, 2] + m[2, 0]) / s; y = (m[1, 2] + m[2, 1]) / s; z = s / 4;
            }
            // q and -q are the same rotation; negating when w < 0 picks the one with w ≥ 0.
            return w < 0 ? new Quaternion(-w, -x, -y, -z) : new Quaternion(w, x, y, z);
        }

        public static explicit operator double[](Quaternion q)
        {
            return new[] { q.w, q.x, q.y, q.z };
        }
    }
}
