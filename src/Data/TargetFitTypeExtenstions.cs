using System;
using Alrinor.Scanning.Data;
using System.Runtime.CompilerServices;
namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Extensions to <see cref="TargetFitType"/>
    /// </summary>
    static public class TargetFitTypeExtenstions
    {
        /// <summary>
        /// Gets the default diameter for a <see cref="TargetFitType"/> in meters.
        /// For <see cref="TargetFitType.Sphere"/> and <see cref="TargetFitType.BlackWhite"/> these value defaults to 6inch = 15,24cm
        /// </summary>
        /// <param name="fitType">The fit.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetDefaultDiameter(this TargetFitType fitType)
        {
            // Values are in meters at 0.0254 m per inch: 3 in = 0.0762, 4.5 in = 0.1143 and 6 in =
            // 0.1524.
            switch (fitType)
            {
                case TargetFitType.Hds3: // 3in
                case TargetFitType.BlackWhite3:
                    return 0.0762;
                case TargetFitType.Sphere: // 6in
                case TargetFitType.BlackWhite:
                case TargetFitType.Hds6:
                    return 0.1524;
                case TargetFitType.BlackWhite4: // 4.5in
                    return 0.1143;
                default:
                    // Any fit type without a case here throws, so a new enum member needs its
                    // diameter added here before callers ask for it.
                    throw new NotImplementedException();
            }
        }
    }
}
