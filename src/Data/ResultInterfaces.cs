/*
 * Contracts for stored results. IResultRel16 holds what every result shares: ids for the result,
 * activity, execution context, project and setup, begin and end times, error text, state and size.
 * The internal interfaces extend it with data for angular and tilt calibration, target scans,
 * setup calculation, distance measurement and range and point scans, while IImageScanResultRel16
 * and IImagingResult are public for image results, and IImagingResult also joins the IResult
 * marker to the shared members. Most members are getters; setters appear only on Name, State and
 * TotalSize of the base and on the calibration and target-evaluation values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Alrinor.Scanning.Data
{
    public interface IResultRel16
    {
        Guid ActivityId { get; }
        DateTime Begin { get; }
        DateTime End { get; }
        string Error { get; }
        Guid ExecutionContext { get; }
        bool Freezed { get; }
        Guid Id { get; }
        /// <summary>
        /// Name, State and TotalSize are the only settable members of the base, so any holder of
        /// the interface can rename a result, change its state or rewrite its size.
        /// </summary>
        string Name { get; set; }
        Guid ProjectId { get; }
        string ScannerSerialNo { get; }
        Guid SetupId { get; }
        ResultState State { get; set; }
        long TotalSize { get; set; }
        string Type { get; }
    }

    internal interface ICaACalculationResultRel16 : IResultRel16
    {
        /// <summary>
        /// Keyed by parameter type, so each parameter appears at most once per result.
        /// </summary>
        Dictionary<CaAKinematicParameter.ParameterType, CaAKinematicParameterWithQuality> CalculatedAngularParameters { get; set; }
        double[] CalculatedStation2Setup { get; set; }
        bool CheckEvaluationQualityFailed { get; set; }
        double CroIdx { get; set; }
        double LenIdx { get; set; }
        double[] Residuals { get; set; }
        double Sigma0 { get; set; }
        bool SignificantParameterChangeDetected { get; set; }
        /// <summary>
        /// Every object has a public ToString, so an implementing class satisfies this member even
        /// without overriding it.
        /// </summary>
        string ToString();
    }

    internal interface ITargetScanResultRel16 : IResultRel16
    {
        Coordinate Center { get; }
        Coordinate CenterFaceI { get; }
        Coordinate CenterFaceII { get; }
        /// <summary>
        /// Besides the PropertyChanged event, these two methods are the only members here that are
        /// not getters.
        /// </summary>
        void ChangeTargetHeight(Setup setup, double newTargetHeight);
        void ChangeTargetId(string newId);
        Face Face { get; }
        bool HasTwoFaces { get; }
        bool IsFlat { get; }
        SensorVector MeasuredCenter { get; }
        SensorVector MeasuredCenterFaceI { get; }
        SensorVector MeasuredCenterFaceII { get; }
        SensorVector NormalVector { get; }
        SensorVector NormalVectorFaceI { get; }
        SensorVector NormalVectorFaceII { get; }
        /// <summary>
        /// Uses PropertyChangedEventHandler from System.ComponentModel, so subscribers receive the
        /// changed property's name in PropertyChangedEventArgs.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;
        Target Target { get; }
        TargetScanResultState TargetScanResultState { get; }
    }

    internal interface ICaATargetScanResultRel16 : ITargetScanResultRel16, IResultRel16
    {
        /// <summary>
        /// Nullable bools allow a third value, null, besides true and false, so readers must handle
        /// null before using them in a condition.
        /// </summary>
        bool? IsHighElevationTarget { get; set; }
        bool? IsHighElevationTargetCandidate { get; set; }
        bool? IsTwoFaceDeviationInRanage { get; set; }
        Tilt RawTiltAtTargetCenterFaceI { get; }
        Tilt RawTiltAtTargetCenterFaceII { get; }
        double Temperature { get; }
        string ToString();
        double? TwoFaceDeviationInAzimuth { get; set; }
        double? TwoFaceDeviationInDistance { get; set; }
        double? TwoFaceDeviationInElevation { get; set; }
    }

    internal interface ICaATiltCalibrationResultRel16 : IResultRel16
    {
        Dictionary<CaAKinematicParameter.ParameterType, CaAKinematicParameterWithQuality> CalibratedTiltParameters { get; set; }
    }

    internal interface ICalculateSetupResultRel16 : IResultRel16
    {
        Backsight[] Backsights { get; }
        CalculateSetupResultState CalculateSetupResultState { get; }
        /// <summary>
        /// The only method on this interface; backsights, state, setup and sigma are read-only.
        /// </summary>
        void Recalculate(double userDefinedOrientation, TargetScanResult[] backsightScans, Coordinate[] orgCoordinates);
        Setup Setup { get; }
        Sigma Sigma { get; }
    }

    public interface IImageScanResultRel16 : IResultRel16
    {
        bool CompensatorState { get; }
        int NoOfFiles { get; }
        Picture[] Pictures { get; }
        bool UpsideDown { get; }
        SensorWindow Window { get; }
    }

    /// <summary>
    /// Marker for every stored result (Result). It must not repeat IResultRel16's members.
    /// </summary>
    public interface IResult
    {
    }

    /// <summary>
    /// An image scan result; as an imaging result it can be asked for a preview.
    /// </summary>
    public interface IImageScanResult : IImagingResult
    {
    }

    public interface IImagingResult : IResult, IResultRel16
    {
        bool CompensatorState { get; }
        int NoOfFiles { get; }
        SensorWindow Window { get; }
    }

    internal interface IMeasureDistanceResultRel16 : IResultRel16
    {
        double AzStdDev { get; }
        Direction Direction { get; }
        double Distance { get; }
        double DistanceStdDev { get; }
        double ElStdDev { get; }
    }

    internal interface IRangeScanResultRel16 : IResultRel16
    {
        /// <summary>
        /// The point count is exposed as a string, so numeric use needs parsing.
        /// </summary>
        string NoOfPoints { get; }
    }

    internal interface IScanResultRel16 : IResultRel16
    {
        BinaryType BinaryType { get; }
        bool CompensatorState { get; }
        double DeltaAzBack { get; }
        double DeltaAzBackNonOverlapping { get; }
        double DeltaAzBackOverlapping { get; }
        double DeltaAzFront { get; }
        double DeltaAzFrontNonOverlapping { get; }
        double DeltaAzFrontOverlapping { get; }
        Version HardwareRevision { get; }
        int NumAz { get; }
        int NumEl { get; }
        int NumInvalidTiltLines { get; }
        int NumOfBackScanLines { get; }
        /// <summary>
        /// Line counts mix types: back scan lines and scanned lines are int, while front,
        /// overlapping and non-overlapping counts are double.
        /// </summary>
        double NumOfFrontScanLines { get; }
        double NumOfNonOverlappingBackLines { get; }
        double NumOfNonOverlappingFrontLines { get; }
        double NumOfOverlappingBackLines { get; }
        double NumOfOverlappingFrontLines { get; }
        int NumReturns { get; }
        int NumScannedLines { get; }
        /// <summary>
        /// Fully qualified because QualityType lives in the Measurement namespace, which this file
        /// does not import.
        /// </summary>
        Alrinor.Scanning.Measurement.QualityType Quality { get; }
        ScanMode ScanMode { get; }
        RangeScanSlice[] ScanSlices { get; }
        bool UpsideDown { get; }
        SensorWindow Window { get; }
    }
}
