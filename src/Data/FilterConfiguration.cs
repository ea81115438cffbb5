namespace Alrinor.Scanning.Data
{
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Defines which filters should run on a resulting RangeImage
    /// </summary>
    public class FilterConfiguration : IFilterConfiguration
    {
        /// <summary>
        /// Gets a value indicating whether the saturated points filter should run.
        /// </summary>
        public bool FilterSaturatedPoints { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// Gets a value indicating whether the artefact filter should run.
        /// </summary>
        public bool FilterArtefactPoints { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// Gets a value indicating whether the low quality filter should run.
        /// </summary>
        public bool FilterLowQualityPoints { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// Gets the setting value for the mixed pixel filter.
        /// </summary>
        public int FilterSetting { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }

        /// <summary>
        /// Initializes a new instance of the FilterConfiguration class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FilterConfiguration()
            : this(true, true, MixedPixelFilterSetting.Medium)
        {
        }

        /// <summary>
        /// Initializes a new instance of the FilterConfiguration class.
        /// <param name="isFlatTarget">Indicates whether the target to scan is flat or sphere.</param>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FilterConfiguration(bool isFlatTarget)
            : this(false, true, isFlatTarget, isFlatTarget ? MixedPixelFilterSetting.Low : MixedPixelFilterSetting.Medium)
        {
        }

        /// <summary>
        /// Initializes a new instance of the FilterConfiguration class.
        /// </summary>
        /// <param name="removeIntensityOverloadedPixels">Indicationg whether SaturatedPointsFilter Filter should run</param>
        /// <param name="removeMixedPixels">Indication whether MixedPixelFilter should run</param>
        /// <param name="mixedPixelFilter">The MixedPixelFilter Setting</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FilterConfiguration(
            bool removeIntensityOverloadedPixels,
            bool removeMixedPixels,
            MixedPixelFilterSetting mixedPixelFilter)
            : this(removeIntensityOverloadedPixels, removeMixedPixels, true, mixedPixelFilter)
        {
        }

        /// <summary>
        /// Initializes a new instance of the FilterConfiguration class.
        /// </summary>
        /// <param name="filterSaturatedPoints">Indicates whether the saturated points filter should run</param>
        /// <param name="filterArtefactPoints">Indication whether the artefact points filter should run</param>
        /// <param name="filterLowQualityPoints">indication whether the low quality points filter should run</param>
        /// <param name="filterSetting">The extent of corrections</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FilterConfiguration(
            bool filterSaturatedPoints,
            bool filterArtefactPoints,
            bool filterLowQualityPoints,
            MixedPixelFilterSetting filterSetting)
        {
            this.FilterSaturatedPoints = filterSaturatedPoints;
            this.FilterArtefactPoints = filterArtefactPoints;
            this.FilterLowQualityPoints = filterLowQualityPoints;
            // The enum is stored as an int, so the tuple and the interface see the numeric
            // setting, not the enum value.
            this.FilterSetting = (int)filterSetting;
        }

        /// <summary>
        /// Refactoring support.
        /// </summary>
        /// <returns>The Filter Configuration as Tuple.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Tuple<bool, bool, bool, int> GetTuple()
        {
            // Item order is saturated, artefact, low quality, then setting. Callers that unpack
            // the tuple depend on this order.
            return new Tuple<bool, bool, bool, int>(this.FilterSaturatedPoints, this.FilterArtefactPoints, this.FilterLowQualityPoints, this.FilterSetting);
        }
    }
}
