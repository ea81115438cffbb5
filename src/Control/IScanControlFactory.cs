namespace Alrinor.Scanning.Control
{
    /// <summary>
    /// Factory interface to create the scan controls.
    /// </summary>
    public interface IScanControlFactory
    {
        /// <summary>
        /// Creates the scan control for the given address.
        /// </summary>
        /// <param name="address">The address to connect to.</param>
        /// <returns>The scan control.</returns>
        IScanControl Open(string address);
    }
}
