namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// A P20 line with one return that the scanner already ran through its mixed pixel filter.
    /// </summary>
    internal class P20CompressedLine : P20DecompressedLine
    {
        internal P20CompressedLine(int numberOfElevations)
            : base(numberOfElevations, 1)
        {
        }

        /// <summary>Whether the line has passed the filters.</summary>
        public bool Filtered { get; set; }
    }
}
