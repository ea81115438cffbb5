/*
 * Quality profiles as integer codes; most names pair an Acc count with a MovMean setting and an
 * optional range suffix, and the explicit values leave gaps in the numbering.
 */
namespace Alrinor.Scanning.Measurement
{
    public enum QualityType
    {
        Acc1_MovMean4,
        Acc2_MovMean4,
        Acc4_MovMean4,
        Acc8_MovMean4,
        Acc16_MovMean4,
        Acc32_MovMean4,
        Acc1_MovMean0,
        Acc2_MovMean0,
        Acc4_MovMean0,
        Acc8_MovMean0,
        Acc16_MovMean0,
        Acc32_MovMean0,
        LaserPointerOff,
        ScanFixAPDVolt,
        Transparent,
        SingleShotFix,
        SingleShotAuto,
        NotDefined,
        /// <summary>
        /// The explicit 31 leaves 18 to 30 unused after NotDefined at 17; the _Range profiles that
        /// follow take 32 to 37.
        /// </summary>
        CameraCal = 31,
        Acc1_MovMean0_Range,
        Acc2_MovMean0_Range,
        Acc4_MovMean0_Range,
        Acc8_MovMean0_Range,
        Acc16_MovMean0_Range,
        Acc32_MovMean0_Range,
        /// <summary>
        /// Fixed at 39, so 38 is unused and 40 is skipped before the next group.
        /// </summary>
        Acc1_MovMean0_Tgt2 = 39,
        /// <summary>
        /// The LongRange profiles take 41 to 46, and the MediumRange profiles continue from 47 to
        /// 52.
        /// </summary>
        Acc1_MovMean0_LongRange = 41,
        Acc2_MovMean0_LongRange,
        Acc4_MovMean0_LongRange,
        Acc8_MovMean0_LongRange,
        Acc16_MovMean0_LongRange,
        Acc32_MovMean0_LongRange,
        Acc1_MovMean0_MediumRange,
        Acc2_MovMean0_MediumRange,
        Acc4_MovMean0_MediumRange,
        Acc8_MovMean0_MediumRange,
        Acc16_MovMean0_MediumRange,
        Acc32_MovMean0_MediumRange
    }
}
