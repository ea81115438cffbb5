using System.Runtime.CompilerServices;
using Alrinor.Scanning.Data;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Use helper to convert unscaled and scaled coordinate.
    /// </summary>
    public static class EnvironmentalCorrectionExtension
    {
        /// <summary>
        /// Applies atmospheric corrections and scale factor to SensorVector, if the corrections are significant.
        /// </summary>
        /// <param name="environmentalCorrection">the environmental correction</param>
        /// <param name="unscaledMeasuredCenter">unscaled SensorVector of the target center</param>
        /// <returns>scaled coordinate</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SensorVector GetScaledMeasuredCenter(this EnvironmentalCorrection environmentalCorrection, SensorVector unscaledMeasuredCenter)
        {
            // Returns null rather than the input when there is no correction or it is not
            // significant, so callers must handle null.
            if (environmentalCorrection != null && environmentalCorrection.IsSignificant)
            {
                float zScaleFactor = environmentalCorrection.AtmosphericScaleFactor;
                // Horizontal axes take both atmospheric and geometric scale; Z takes the
                // atmospheric scale only.
                float xyScaleFactor = environmentalCorrection.AtmosphericScaleFactor * environmentalCorrection.GeometricScaleFactor;
                return SensorVector.FromXYZ(unscaledMeasuredCenter.X * xyScaleFactor,
                                            unscaledMeasuredCenter.Y * xyScaleFactor,
                                            unscaledMeasuredCenter.Z * zScaleFactor);
            }

            return null;
        }

        /// <summary>
        /// Removes atmospheric corrections and scale factor from SensorVector, if the corrections are significant.
        /// </summary>
        /// <param name="environmentalCorrection">the environmental correction</param>
        /// <param name="scaledMeasuredCenter">scaled SensorVector of the target center</param>
        /// <returns>unscaled coordinate</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SensorVector GetUnscaledMeasuredCenter(this EnvironmentalCorrection environmentalCorrection, SensorVector scaledMeasuredCenter)
        {
            if (environmentalCorrection != null && environmentalCorrection.IsSignificant)
            {
                float zScaleFactor = environmentalCorrection.AtmosphericScaleFactor;
                float xyScaleFactor = environmentalCorrection.AtmosphericScaleFactor * environmentalCorrection.GeometricScaleFactor;
                // The exact inverse of GetScaledMeasuredCenter, dividing by the same factors; a
                // zero factor gives infinity or NaN.
                return SensorVector.FromXYZ(scaledMeasuredCenter.X / xyScaleFactor,
                                            scaledMeasuredCenter.Y / xyScaleFactor,
                                            scaledMeasuredCenter.Z / zScaleFactor);
            }

            return null;
        }
    }
}
