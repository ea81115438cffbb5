namespace Alrinor.Scanning.Data
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// Maps an intensity through a piecewise-linear curve of three segments from (0,0) via (X1,Y1)
    /// and (X2,Y2) to (1,1); only Id and the four control values are data members, the section
    /// tables are built in the constructor and again after deserialization.
    /// </summary>
    [DataContract]
    public class UserIntensityMap
    {
        private float[,] _sectionPointsInvers;
        private float[,] _sectionPoints;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserIntensityMap(Guid scanResultId, NamedIntensityMap theme)
            : this(scanResultId, theme.X1, theme.Y1, theme.X2, theme.Y2)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserIntensityMap(Guid scanResultId, float x1, float y1, float x2, float y2)
        {
            this.Id = scanResultId;
            this.X1 = x1;
            this.Y1 = y1;
            this.X2 = x2;
            this.Y2 = y2;

            // Each row holds x, y and the slope of the segment that starts there; the last row's
            // slope stays 0 because no segment follows it.
            this._sectionPoints = new float[,]
                {
                    { 0, 0, 0 },
                    { this.X1, this.Y1, 0 },
                    { this.X2, this.Y2, 0 },
                    { 1, 1, 0 }
                };
            // GetUpperBound(0) is 3 here, so slopes are computed for rows 0 to 2 only. Equal
            // neighbouring x values divide by zero and give an infinite or NaN slope in float
            // arithmetic rather than an exception.
            for (var i = 0; i < this._sectionPoints.GetUpperBound(0); i++)
            {
                // Example: with X1=0.2, Y1=0.5 the first slope is (0.5-0)/(0.2-0) = 2.5.
                var gradient = (this._sectionPoints[i + 1, 1] - this._sectionPoints[i, 1])
                    / (this._sectionPoints[i + 1, 0] - this._sectionPoints[i, 0]);
                this._sectionPoints[i, 2] = gradient;
            }

            // The inverse table is fixed and does not depend on X1, Y1, X2 or Y2.
            this._sectionPointsInvers = new float[,]
                {
                    { 0, 0, 0 },
                    { 0.8f, 0.05f, 0 },
                    { 0.99f, 0.12f, 0 },
                    { 1, 1, 0 }
                };
            for (var i = 0; i < this._sectionPointsInvers.GetUpperBound(0); i++)
            {
                var gradient = (this._sectionPointsInvers[i + 1, 1] - this._sectionPointsInvers[i, 1]) 
                    / (this._sectionPointsInvers[i + 1, 0] - this._sectionPointsInvers[i, 0]);
                this._sectionPointsInvers[i, 2] = gradient;
            }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            var map = new UserIntensityMap(Id, X1, Y1, X2, Y2);
            this._sectionPoints = map._sectionPoints;
            this._sectionPointsInvers = map._sectionPointsInvers;
        }

        [DataMember]
        public Guid Id { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public float X1 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public float Y1 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public float X2 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public float Y2 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float AdjustIntensity(float intensity)
        {
            return this.AdjustIntensity(intensity, this._sectionPoints);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float AdjustInverseIntensity(float intensity)
        {
            return this.AdjustIntensity(intensity, this._sectionPointsInvers);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private float AdjustIntensity(float intensity, float[,] sectionPoints)
        {
            // Negative intensities pass through unchanged.
            if (0 > intensity)
            {
                return intensity;
            }

            // Assumes x values rise row by row; the first segment whose right end is at or above
            // the input is used.
            for (var i = 0; i < sectionPoints.GetUpperBound(0); i++)
            {
                if (intensity <= sectionPoints[i + 1, 0]) //we want the first `matching` segment only
                {
                    // Example: intensity 0.1 with the 2.5 slope above gives 0 + 0.1*2.5 = 0.25.
                    return sectionPoints[i, 1] + ((intensity - sectionPoints[i, 0]) * sectionPoints[i, 2]);
                }
            }

            // Any intensity above the last x of 1 is clamped to 1.
            return 1.0f;
        }
    }
}
