namespace Alrinor.Scanning
{
    /// <summary>
    /// Remote procedure definition for web service.
    /// </summary>
    public static class ControlScanStoreBinaryRpc
    {
        /// <summary>
        /// Gets the service identifier.
        /// </summary>
        public const ushort ServiceIdentifier = 0;

        /// <summary>
        /// Method types.
        /// </summary>
        public enum MethodType : short
        {
            /// <summary>
            /// Inserts or updates setup in data base.
            /// </summary>
            InsertOrUpdate,

            /// <summary>
            /// Checks for sufficient disk space.
            /// </summary>
            HasSufficientDiskSpace,

            /// <summary>
            /// Gets project information.
            /// </summary>
            GetProjectInfo,

            /// <summary>
            /// Prepares the results.
            /// </summary>
            PrepareTaskResult,

            /// <summary>
            /// Writes binary data to disk.
            /// </summary>
            WriteBinaryData,

            /// <summary>
            /// Finalizes the results.
            /// </summary>
            FinalizeResult,
        }
    }
}
