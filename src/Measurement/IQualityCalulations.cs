/*
 * Contract for converting between quality profiles, quality indexes, resolutions and range scan
 * modes, and for checking or recommending parameter combinations.
 */
using Alrinor.Scanning.Data;

namespace Alrinor.Scanning.Measurement
{
    public interface IQualityCalulations
    {
        QualityType GetQualityType(int qualityIndex, ResolutionType resolutionType, RangeScanMode rangeScanMode);
        QualityType GetQualityType(int qualityIndex, AngularResolution resolution, RangeScanMode rangeScanMode);
        int GetQualityIndex(QualityType qualityType, ResolutionType resolutionType, RangeScanMode rangeScanMode);
        int GetQualityIndex(QualityType qualityType, double resolution, RangeScanMode rangeScanMode);
        /// <summary>
        /// These overloads take the index from a whole scan setting or range scan instead of from
        /// separate values.
        /// </summary>
        int GetQualityIndex(ScanSetting scanSetting);
        int GetQualityIndex(RangeScan rangeScan);
        int GetResolutionIdx(double resolution);
        double GetResolution(ResolutionType resolutionType);
        double[] SupportedResolutionsTable { get; }
        RangeScanMode QualityType2RangeScanMode(QualityType qualityType);
        bool CheckParameters(QualityType qualityProfile, AngularResolution resolution, RangeScanMode rangeScanMode);
        /// <summary>
        /// Returns a profile for the given resolution and mode, while CheckParameters only answers
        /// with a bool whether the combination is accepted.
        /// </summary>
        QualityType RecommendQualityType(QualityType qualityProfile, AngularResolution resolution, RangeScanMode rangeScanMode);
        ScanParameterValidator Validator { get; }
    }
}
