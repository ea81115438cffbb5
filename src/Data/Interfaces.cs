/*
 * Read-only views of atmospheric and geometric corrections, filter settings, project summaries and
 * traverse stations, plus a settable live-preview holder and a traverse calculator whose methods
 * change its state. Apart from CurrentPreview's setter, the calculator's methods and GetTuple,
 * every member is a getter.
 */
using System;
using System.Collections.Generic;

namespace Alrinor.Scanning.Data
{
    public interface IAtmosphericCorrection
    {
        double TemperatureInGradC { get; }
        double PressureInMilliBar { get; }
        double AtmosphericCorrectionInPpm { get; }
    }

    public interface ICurrentLivePreview
    {
        LivePreview CurrentPreview { get; set; }
    }

    public interface IFilterConfiguration
    {
        bool FilterSaturatedPoints { get; }
        bool FilterArtefactPoints { get; }
        bool FilterLowQualityPoints { get; }
        int FilterSetting { get; }
        /// <summary>
        /// Returns three bools and an int, the same types as the four properties above, bundled
        /// into one immutable Tuple.
        /// </summary>
        Tuple<bool, bool, bool, int> GetTuple();
    }

    public interface IGeometricCorrection
    {
        double GroundHeight { get; }
        double UserDefGeometricCorrectionInPpm { get; }
        double GeometricCorrectionInPpm { get; }
        bool ApplyToScans { get; }
    }

    public interface IProjectInfo
    {
        Guid Id { get; }
        string Name { get; }
        long Size { get; }
        int NumberOfControlPoints { get; }
        StorageLocation Location { get; }
        Version DataSetVersion { get; }
        ScannerType ScannerType { get; }
        /// <summary>
        /// A uint, so it cannot be negative, and arithmetic past uint.MaxValue wraps in an
        /// unchecked context.
        /// </summary>
        uint ModificationIndex { get; }
    }

    public interface ITraverseCalculator
    {
        void Adjust();
        void Unadjust();
        /// <summary>
        /// SortedList keeps stations in ascending key order, and adding a duplicate key throws
        /// ArgumentException.
        /// </summary>
        SortedList<int, ITraverseStation> Stations { get; }
        bool RecalculateTraverseResults();
        void CalculateTraverseResults();
    }

    public interface ITraverseStation
    {
        List<Backsight> BacksightResults { get; }
        List<Point> Backsights { get; }
        Point Foresight { get; }
        TargetScanResult ForesightScan { get; }
        bool IsLastStation { get; }
        bool IsTraverseControlPoint { get; }
        int NoBacksights { get; }
        Setup Setup { get; }
        List<Point> Sideshots { get; }
        List<TargetScanResult> SideshotScans { get; }
        Point StationPoint { get; }
        double UserDefinedOrientation { get; }
        int StationIndex { get; }
    }
}
