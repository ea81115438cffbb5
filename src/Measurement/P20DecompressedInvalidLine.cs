/*
 * Builds a decompressed line in which every point is invalid, sized by elevations and returns and
 * tagged with its line number.
 */
namespace Alrinor.Scanning.Measurement
{
    #region Using Directives

    using System.Reflection;
    using System.Runtime.CompilerServices;

    #endregion

    [Obfuscation(Feature = "controlflow", Exclude = true)]
    internal class P20DecompressedInvalidLine : P20DecompressedLine
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal P20DecompressedInvalidLine(int numberOfElevations, int numberOfReturns, int lineNumber) :
            base(numberOfElevations, numberOfReturns)
        {
            this.LineSpatialIndex = lineNumber;
            // This runs after the base constructor has sized the line, so the marking covers all
            // points of the requested size.
            this.MarkAllPointsInvalid();
        }
    }
}
