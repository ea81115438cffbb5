using System;

namespace Alrinor.Scanning.Mathematics
{
    public static class AngleFunctions
    {
        /// <summary>
        /// Folds a sensor direction (signed radians) measured through the zenith or nadir, |el| &gt; π/2,
        /// into the same direction with |el| ≤ π/2: az turns by π and el is mirrored at ±π/2.
        /// Directions with |el| ≤ π/2 come back unchanged.
        /// </summary>
        public static Tuple<double, double> SeparateFaceFromDirection(double az, double el)
        {
            if (Math.Abs(el) <= Math.PI / 2)
                return Tuple.Create(az, el);
            el = (el > 0 ? Math.PI : -Math.PI) - el;
            az = AngleHelper.ConvertToSignedRadian(az + Math.PI);
            return Tuple.Create(az, el);
        }
    }
}
