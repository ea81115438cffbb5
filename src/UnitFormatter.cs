/*
 * Splits a number into a scaled value and an SI prefix by scanning a table of powers from 1E24
 * down to 1E-24.
 */
using System;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning
{
    internal class UnitFormatter
    {
        /// <summary>
        /// Order matters: entries run from the largest power to the smallest, so the first power
        /// not above the magnitude is the correct one.
        /// </summary>
        private static readonly Tuple<double, string>[] knSiPrefix = new Tuple<double, string>[]
        {
            new Tuple<double, string>(1E24, "Y"),
            new Tuple<double, string>(1E21, "Z"),
            new Tuple<double, string>(1E18, "E"), 
            new Tuple<double, string>(1E15, "P"), 
            new Tuple<double, string>(1E12, "T"), 
            new Tuple<double, string>(1E9, "G"), 
            new Tuple<double, string>(1E6, "M"), 
            new Tuple<double, string>(1E3, "k"),
            new Tuple<double, string>(1, ""), 
            new Tuple<double, string>(1E-3, "m"), 
            new Tuple<double, string>(1E-6, "μ"), 
            new Tuple<double, string>(1E-9, "n"), 
            new Tuple<double, string>(1E-12, "p"), 
            new Tuple<double, string>(1E-15, "f"),
            new Tuple<double, string>(1E-18, "a"),
            new Tuple<double, string>(1E-21, "z"),
            new Tuple<double, string>(1E-24, "y"), 
        };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Tuple<double, string> MetricPrefix(double number)
        {
            double abs = Math.Abs(number);

            foreach (Tuple<double, string> powerAndPrefix in knSiPrefix)
            {
                // The first match wins: 12500 meets 1E3 and gives (12.5, "k"), and -0.0042 meets
                // 1E-3 and gives (-4.2, "m"); the sign stays because number, not abs, is divided.
                if (abs >= powerAndPrefix.Item1)
                {
                    double power = powerAndPrefix.Item1;
                    string prefix = powerAndPrefix.Item2;

                    return Tuple.Create(number / power, prefix);
                }
            }

            // Reached for zero, for magnitudes below 1E-24 and for NaN, which fails every
            // comparison; the number comes back unscaled with an empty prefix.
            return Tuple.Create(number, string.Empty);
        }
    }
}
