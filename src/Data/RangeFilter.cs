/*
 * Holds a minimum and maximum range limit with separate on/off switches for each bound and an
 * overall switch, serialized as a data contract. Values are set only through the constructors,
 * which derive the flags.
 */
namespace Alrinor.Scanning.Data
{
    using System.Runtime.Serialization;

    using System;

    [DataContract]
    public struct RangeFilter : System.ICloneable
    {
        public RangeFilter(double min, double max, bool applyFilter)
            : this()
        {
            this.MinRange = min;
            this.MaxRange = max;
            this.ApplyRangeFilter = applyFilter;
            // A bound is switched on only when it narrows the absolute limits. With min 0 and max
            // 1200, both bound flags stay false even though ApplyRangeFilter is true.
            this.ApplyMaxRange = applyFilter && max < AbsoluteMaxRange;
            this.ApplyMinRange = applyFilter && min > AbsoluteMinRange;
        }

        public RangeFilter(double min, double max, bool applyMinRange, bool applyMaxRange)
            : this()
        {
            this.MinRange = min;
            this.MaxRange = max;
            this.ApplyMaxRange = applyMaxRange;
            this.ApplyMinRange = applyMinRange;
            // The overall switch is derived here, so it is true exactly when at least one bound is
            // applied.
            this.ApplyRangeFilter = this.ApplyMaxRange || this.ApplyMinRange;
        }

        public object Clone()
        {
            return this.CloneT();
        }

        public RangeFilter CloneT()
        {
            // Copies through the per-bound constructor, so the copy's overall switch is recomputed
            // from the two bound flags rather than copied.
            return new RangeFilter(this.MinRange, this.MaxRange, this.ApplyMinRange, this.ApplyMaxRange);
        }

        public const int AbsoluteMaxRange = 1200;
        public const int AbsoluteMinRange = 0;              

        #region Public Properties
        [DataMember]
        public double MinRange { get; private set; }

        [DataMember]
        public double MaxRange { get; private set; }

        [DataMember]
        public bool ApplyMinRange { get; private set; }

        [DataMember]
        public bool ApplyMaxRange { get; private set; }

        [DataMember]
        public bool ApplyRangeFilter { get; private set; }

        #endregion
    }
}
