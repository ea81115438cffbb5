/*
 * Visitor over twelve activity types from the Data namespace, one Visit overload each. Overloads
 * are chosen from the argument's static type at compile time, so every implementing class must
 * define all twelve, and a call with a base-typed variable will not compile unless a matching
 * overload exists.
 */
namespace Alrinor.Scanning.Measurement
{
    public interface IActivityVisitor
    {
        void Visit(Alrinor.Scanning.Data.RangeScan rangeScan);
        void Visit(Alrinor.Scanning.Data.ImageScan image);
        void Visit(Alrinor.Scanning.Data.TargetScan targetScan);
        void Visit(Alrinor.Scanning.Data.AdjustWhiteBalance adjustWhiteBalance);
        void Visit(Alrinor.Scanning.Data.ImageScanExtCam imageScanExtCam);
        void Visit(Alrinor.Scanning.Data.CaACalculation caACalculation);
        void Visit(Alrinor.Scanning.Data.CaATiltCalibration caATiltCalibration);
        void Visit(Alrinor.Scanning.Data.CalculateSetup calculateSetup);
        void Visit(Alrinor.Scanning.Data.ExtCamFieldOrientCalculation extCamFieldOrientCalculation);
        void Visit(Alrinor.Scanning.Data.MeasureDistance measureDistance);
        void Visit(Alrinor.Scanning.Data.ExtCamFieldOrientReCalculation extCamFieldOrientReCalculation);
        void Visit(Alrinor.Scanning.Data.WarmUpActivity warmUpActivity);
    }
}
