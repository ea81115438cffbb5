/*
 * Removes noise-flagged points from decompressed scan lines, either lazily over a sequence or for
 * a single line in live mode. Both paths accept only IP20DecompressedLine instances and throw
 * ArgumentException for anything else. The sequence path reads per-point flag arrays from the line
 * itself, while the live path first builds a MixedPixelLine from the line and reads saturation,
 * WFD and mixed-pixel results from it. Each valid point is tested against the enabled filters, and
 * the lines are changed in place rather than copied.
 */
using System;
using System.Collections.Generic;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Helper functions based on Iterators in the C# language
    /// </summary>
    public static partial class FilterIterators
    {
        /// <summary>
        /// Filter out points that had issues in the scanner. For example, can filter out any points that are close to a depth discontinuity.
        /// </summary>
        /// <param name="unfilteredLines"></param>
        /// <param name="filterOutSaturatedPoints"></param>
        /// <param name="filterOutWfdFlaggedPoints"></param>
        /// <param name="filterOutSwMixedPixelPoints"></param>
        /// <param name="filterOutAmbiguityPoints"></param>
        /// <param name="scanningScannerType"></param>
        /// <returns></returns>
        public static IEnumerable<IDecompressedLine> GetLinesFilteringOutNoisePoints(
            IEnumerable<IDecompressedLine> unfilteredLines,
            bool filterOutSaturatedPoints,
            bool filterOutWfdFlaggedPoints,
            bool filterOutSwMixedPixelPoints,
            bool filterOutAmbiguityPoints,
            ScannerType scanningScannerType)
        {
            // Because this method is an iterator, nothing here runs, including this conversion,
            // until the caller starts enumerating.
            MarvinFilter.ScannerFamily marvinFilterScanningType = MarvinFilter.ScanningScannerTypeToMarvinFilterScanningType(scanningScannerType);

            foreach (IDecompressedLine line in unfilteredLines)
            {
                // The as-cast gives null for any other line type, which sends control to the
                // exception branch.
                IP20DecompressedLine ip20Line = line as IP20DecompressedLine;
                if (ip20Line != null)
                {
                    int numElevations = line.NumElevations;
                    // Use the artifact property based on the scanner family.
                    bool[] wfdPoints = (marvinFilterScanningType == MarvinFilter.ScannerFamily.P20Family) ?
                        ip20Line.ArtifactSNR : ip20Line.ArtifactDistanceOrMixedPixel;

                    for (int i = 0; i < numElevations; i++)
                    {
                        // Validity is checked once per index, so a point matching several enabled
                        // flags is passed to RemovePointAtIndex once for each of them.
                        if (line.IsPointValid(i))
                        {
                            // Filter out points we believe contain artifacts and noise.
                            if (filterOutAmbiguityPoints && ip20Line.Ambiguity[i])
                            {
                                line.RemovePointAtIndex(i);
                            }
                            if (filterOutSaturatedPoints && ip20Line.ADCOverflow[i])
                            {
                                line.RemovePointAtIndex(i);
                            }
                            // When the software mixed-pixel filter is on, the WFD test is skipped
                            // entirely: with both switches true, a point flagged only by WFD and
                            // not by MixedPixelFilterResult is kept.
                            if (filterOutSwMixedPixelPoints)
                            {
                                if (ip20Line.MixedPixelFilterResult[i])
                                {
                                    line.RemovePointAtIndex(i);
                                }
                            }
                            else if (filterOutWfdFlaggedPoints && wfdPoints[i])
                            {
                                line.RemovePointAtIndex(i);
                            }
                        }
                    }
                    // The yielded object is the same line the caller supplied, now with the
                    // flagged points removed.
                    yield return line;
                }
                else
                {
                    // Thrown during enumeration, so lines earlier in the sequence have already
                    // been yielded and modified.
                    throw new ArgumentException("Wrong type of line.");
                }
            }
        }

        /// <summary>
        /// A version of the above for live processing.
        /// </summary>
        /// <param name="unfilteredLine"></param>
        /// <param name="scanningScannerType"></param>
        /// <param name="filterOutSaturatedPoints"></param>
        /// <param name="filterOutWfdFlaggedPoints"></param>
        /// <param name="filterOutSWMixedPixelPoints"></param>
        /// <param name="filterOutAmbiguityPoints"></param>
        /// <returns></returns>
        public static IDecompressedLine LiveModeGetLineFilteringOutNoisePoints(
            IDecompressedLine unfilteredLine,
            ScannerType scanningScannerType,
            bool filterOutSaturatedPoints,
            bool filterOutWfdFlaggedPoints,
            bool filterOutSWMixedPixelPoints,
            bool filterOutAmbiguityPoints)
        {
            if (unfilteredLine is IP20DecompressedLine)
            {
                MixedPixelLine mpLine = new MixedPixelLine();
                // The mixed-pixel data is imported before any point is removed, so its Status and
                // MixedPixelFilterResult describe the unfiltered line.
                mpLine.Import((IP20DecompressedLine)unfilteredLine, 2, scanningScannerType);
                int numElevations = unfilteredLine.NumElevations;
                for (int i = 0; i < numElevations; i++)
                {
                    if (unfilteredLine.IsPointValid(i))
                    {
                        // Ambiguity still comes from the line itself; only saturation, WFD and
                        // mixed-pixel results come from mpLine.
                        if (filterOutAmbiguityPoints && ((IP20DecompressedLine)unfilteredLine).Ambiguity[i])
                        {
                            unfilteredLine.RemovePointAtIndex(i);
                        }
                        if (filterOutSaturatedPoints && mpLine.Status[i].Saturated)
                        {
                            unfilteredLine.RemovePointAtIndex(i);
                        }
                        // Same precedence as the sequence version: the software mixed-pixel result
                        // replaces the WFD test rather than adding to it.
                        if (filterOutSWMixedPixelPoints)
                        {
                            if (mpLine.MixedPixelFilterResult[i])
                            {
                                unfilteredLine.RemovePointAtIndex(i);
                            }
                        }
                        else if (filterOutWfdFlaggedPoints && mpLine.Status[i].Wfd)
                        {
                            unfilteredLine.RemovePointAtIndex(i);
                        }
                    }
                }
                // Returns the same instance that was passed in, modified in place.
                return unfilteredLine;
            }
            else
            {
                // Unlike the deferred sequence version, this is thrown as soon as the method is
                // called.
                throw new ArgumentException("Wrong type of line.");
            }
        }
    }
}
