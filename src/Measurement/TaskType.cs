/*
 * Task kinds as integer codes, from RangeScan at 0 to DoubleScanAndImaging at 5.
 */
namespace Alrinor.Scanning.Measurement
{
    public enum TaskType
    {
        RangeScan,
        Imaging,
        RangeAndImaging,
        Empty,
        DoubleScan,
        DoubleScanAndImaging,
    };
}
