using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Alrinor.Scanning.Data;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Contains static filters used by public methods in Filters class.
    /// </summary>
    public static partial class FilterIterators
    {
        /// <summary>
        /// Separating lines for streaming.
        /// </summary>
        /// <param name="lines">Input: enumeration of lines</param>
        /// <param name="numOfNonOverlappingFrontLines">Number of non-overlapping lines in the front half</param>
        /// <param name="numOfOverlappingFrontLines">Number of overlapping lines in the front half</param>
        /// <param name="numOfNonOverlappingBackLines">Number of non-overlapping lines in the back half</param>
        /// <param name="numOfOverlappingBackLines">Number of overlapping lines in the back half</param>
        /// <param name="keepOriginalLineNumbering">Bool determining whether to keep index (true->yes, false->no)</param>
        /// <returns>Enumeration of lines</returns>
        public static IEnumerable<IDecompressedLine> SeparateLinesForStreams(this IEnumerable<IDecompressedLine> lines, int numOfNonOverlappingFrontLines, int numOfOverlappingFrontLines,
            int numOfNonOverlappingBackLines, int numOfOverlappingBackLines, bool keepOriginalLineNumbering)
        {
            // Expected index ranges: [0, A) front kept, [A, A+B) front overlap dropped, [A+B,
            // A+B+C) back kept, then D back overlap dropped, where A..D are the four counts in
            // parameter order. Any other index throws.
            int numOfLines = numOfNonOverlappingFrontLines + numOfOverlappingFrontLines;

            foreach (IDecompressedLine currentLine in lines)
            {
                if (currentLine.LineSpatialIndex >= numOfNonOverlappingFrontLines && currentLine.LineSpatialIndex < numOfLines)
                {
                    continue;
                }
                else if (currentLine.LineSpatialIndex < numOfNonOverlappingFrontLines)
                {
                    yield return currentLine;
                }
                else if (currentLine.LineSpatialIndex >= numOfLines && currentLine.LineSpatialIndex < numOfLines + numOfNonOverlappingBackLines)
                {
                    if (keepOriginalLineNumbering)
                    {
                        // Kept back lines retain their original indices, so the output has a gap
                        // of numOfOverlappingFrontLines indices.
                        yield return currentLine;
                    }
                    else
                    {
                        // Original line has the LineSpatialIndex values of the original scanning order.
                        // To preserve the original line is important in some contect of the user (e.g. machine),
                        // but it can save time and SW logic, if we can make the LineSpatialIndex values consecutive
                        // to be able to -for instance- do orthogonalization without extra logic.
                        // Therefore we need a line header with consecutive values in some parts of the UDC pipeline.

                        IDecompressedLine csLine = currentLine.ShallowCopy();
                        {
                            // Shifting by the front overlap count closes the gap left by the
                            // dropped lines. Example: A=10, B=2 gives back line 12 the index 10,
                            // so it directly follows front line 9.
                            csLine.LineSpatialIndex = currentLine.LineSpatialIndex - numOfOverlappingFrontLines;
                        }

                        yield return csLine;
                    }
                }
                else if (currentLine.LineSpatialIndex >= numOfLines + numOfNonOverlappingBackLines
                        && currentLine.LineSpatialIndex < numOfLines + numOfNonOverlappingBackLines + numOfOverlappingBackLines)
                {
                    continue;
                }
                else
                {
                    // Thrown lazily, only when enumeration reaches an out-of-range line. Earlier
                    // lines have already been yielded by then, and a negative index also lands
                    // here.
                    throw new InvalidFilterCriteriaException("More lines than expected");
                }
            }
        }

        /// <summary>
        /// Transform the light intensity based on user intensity map.
        /// </summary>
        /// <param name="lines">Input: enumeration of lines</param>
        /// <param name="userIntensityMap">Input: user-defined intensity map</param>
        /// <returns>Enumeration of lines</returns>
        public static IEnumerable<IDecompressedLine> UserIntensityMapTransformLight(this IEnumerable<IDecompressedLine> lines,
            UserIntensityMap userIntensityMap)
        {
            foreach (IDecompressedLine currentLine in lines)
            {
                // Intensity is changed in place on the input line, not on a copy, so the caller's
                // line objects are altered as enumeration proceeds.
                for(int i=0;i<currentLine.NumElevations;i++)
                {
                    // Negative intensities are passed through unchanged.
                    if (currentLine.Intensity[i] < 0)
                        continue;

                    // Order matters: AdjustInverseIntensity is applied first, then AdjustIntensity
                    // is applied to its result.
                    currentLine.Intensity[i] = userIntensityMap.AdjustInverseIntensity(currentLine.Intensity[i]);
                    currentLine.Intensity[i] = userIntensityMap.AdjustIntensity(currentLine.Intensity[i]);
                }
                yield return currentLine;
            }
        }
    } // class FilterIterators
} // namespace Alrinor.Scanning.Measurement
