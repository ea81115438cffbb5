/*
 * Names the C10 format scan modes as integer codes and reserves -1 for an invalid mode.
 */
namespace Alrinor.Scanning.Measurement.C10Format
{
    public enum C10ScanMode
    {
        MODE_INVALID = -1,				// Invalid scan mode
        /// <summary>
        /// Counting restarts after the explicit -1, so this mode is 0 and each following mode is
        /// one higher.
        /// </summary>
        MODE_SAW_SCANNING,
        MODE_BI_SCANNING,
        MODE_TRI_SCANNING,
        MODE_DOME_SCANNING,
        MODE_SPLIT_SCANNING,
        MODE_SPLIT_SAW_SCANNING,
        MODE_REVERSED_DOME_SCANNING,
        MODE_REVERSED_SAW_SCANNING,
        MODE_DATA_TEST,
        MODE_REVERSED_SPLIT_DOME_SCANNING,
        MODE_REVERSED_SPLIT_SAW_SCANNING
    }
}
