namespace Alrinor.Scanning
{
    using System;
    using System.ServiceModel;
    using Alrinor.Scanning.Data;

    /// <summary>
    /// This interface represents a proxy for the web service to store scan data.
    /// </summary>
    /// <remarks>
    /// If scans are performed "sync" the scan data is directly transferred to the 
    /// web service which stores the results either locally or remote.
    /// </remarks>
    [ServiceContract]
    public interface IControlScanStore
    {
        /// <summary>
        /// Inserts or updates the given setup and activity group combination in data base.
        /// </summary>
        /// <param name="setup">The setup.</param>
        /// <param name="activityGroup">The activity group.</param>
        /// <param name="createSetupThumbnail">Create the thumbnail for the given setup</param>
        /// <returns>True if inserted/updated, false otherwise.</returns>
        [OperationContract]
        bool InsertOrUpdate(Setup setup, ActivityGroup activityGroup, bool createSetupThumbnail);

        /// <summary>
        /// Check to have sufficient space for the setup, activity combination.
        /// </summary>
        /// <param name="projectId">The id of the project used.</param>
        /// <param name="activities">The activities indicating the operations to perform.</param>
        /// <returns> 
        /// True if sufficient space could be reserved, false otherwise.
        /// </returns>
        /// <remarks>This method checks for the activity group whether there is enough space for extraction/import activities. This method must not be
        /// used if the activity only contains scanning activities.</remarks>
        [OperationContract]
        bool HasSufficientDiskSpace(Guid projectId, Activity[] activities);

        /// <summary>
        /// Gets the information associated to the given project id.
        /// </summary>
        /// <param name="projectId">The project id.</param>
        /// <returns>The project information if found, null otherwise.</returns>
        [OperationContract]
        ProjectInfo GetProjectInfo(Guid projectId);

        /// <summary>
        /// Prepares the results of a scan step calculation given by the task result.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="binaryType">The type of binary data.</param>
        /// <returns>Path of the temporarily created folder for the given results.</returns>
        [OperationContract]
        string PrepareTaskResult(Result result, params BinaryType[] binaryType);

        /// <summary>
        /// Writes binary data to disk.
        /// </summary>
        /// <param name="blob">The blob to write.</param>
        /// <remarks>
        /// The given path in the data is used to write the blob to disk. The starting slash of
        /// the path is not allowed, instead a relative path based on the project id is expected.
        /// </remarks>
        [OperationContract]
        void WriteBinaryData(BinaryData blob);

        /// <summary>
        /// Finalizes the results of a scan step.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <remarks>This method copies data to the station(s) for which it is defined.</remarks>
        [OperationContract]
        void FinalizeResult(Result result);

        /// <summary>
        /// Gets the uri of the current service interface.
        /// </summary>
        /// <returns>Uri's of the current service interface.</returns>
        [OperationContract]
        string[] GetUri();
    }
}
