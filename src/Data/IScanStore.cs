/*
 * Declares the operations a scan store client can call over WCF. They cover reads of projects,
 * setups, results, points and their metadata, writes through the Update overloads, and deletes.
 * They also cover storage formatting and cloning, and streamed or chunked access to blob and file
 * data. Most calls about a project's contents take that project's Guid as their first argument.
 * Several calls return a Guid that later calls take back, which ties them into sequences described
 * at those operations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using Alrinor.Scanning.Mathematics;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Service contract of the scan store (net.tcp://host:10000/ScanStore, see ScanStoreFactory).
    /// ScanStoreProxy forwards each of these operations to a channel of this contract.
    /// </summary>
    [ServiceContract]
    public interface IScanStore
    {
        [OperationContract]
        string[] GetUri();

        [OperationContract]
        Version GetScanStoreVersion();

        [OperationContract]
        Version GetDataSetVersion();

        [OperationContract]
        IEnumerable<ProjectInfo> GetProjects();

        [OperationContract]
        ProjectInfo GetProjectInfo(Guid id);

        [OperationContract]
        Project GetProject(Guid id);

        [OperationContract]
        Result[] GetResults(Guid projectId, Guid setupId);

        [OperationContract]
        Result[] GetWritableResults(Guid projectId, Guid setupId);

        /// <summary>
        /// Narrows the setup's results to the given ids; these ids are ints, while GetResult and
        /// DeleteResult name a result by Guid.
        /// </summary>
        [OperationContract]
        Result[] GetListedResults(Guid projectId, Guid setupId, int[] resultIds);

        /// <summary>
        /// Gives the count alone, so a client can size a list or skip an empty setup without
        /// transferring the results.
        /// </summary>
        [OperationContract]
        int GetNoOfResults(Guid projectId, Guid setupId);

        [OperationContract]
        Setup GetSetup(Guid projectId, Guid setupId);

        [OperationContract]
        Backsight[] GetBacksights(Guid projectId, Guid setupId);

        [OperationContract]
        string GetSetupReport(Guid projectId, Guid setupId);

        [OperationContract]
        Activity GetActivity(Guid projectId, Guid activityId);

        /// <summary>
        /// Paged read: startIndex and count select a block of the project's points, so a large
        /// point list can be fetched over several calls.
        /// </summary>
        [OperationContract]
        Point[] GetPoints(Guid projectId, int startIndex, int count);

        [OperationContract]
        Point GetPoint(Guid projectId, Guid pointId);

        [OperationContract]
        UserIntensityMap[] GetUserIntensityMaps(Guid projectId);

        [OperationContract]
        EnvironmentalCorrection GetCurrentEnvironmentalCorrection(Guid projectId);

        /// <summary>
        /// WCF requires a unique operation name within a contract, so each Update overload carries
        /// its own Name. Clients and service match on these wire names, so renaming one breaks
        /// callers built against the old name.
        /// </summary>
        [OperationContract(Name = "UpdateProject")]
        void Update(Project project);

        [OperationContract(Name = "UpdatePoint")]
        void Update(Point point);

        [OperationContract(Name = "UpdatePoints")]
        void Update(Point[] points);

        [OperationContract(Name = "UpdateResult")]
        void Update(Result result);

        [OperationContract(Name = "UpdateSetup")]
        void Update(Setup setup);

        /// <summary>
        /// Each backsight result travels paired with its point in a Tuple, so the two related items
        /// cannot get out of step.
        /// </summary>
        [OperationContract]
        void SaveSetup(CalculateSetupResult setupResult, Tuple<TargetScanResult, Point>[] backSightResults);

        [OperationContract(Name = "UpdateTraverse")]
        void Update(Traverse traverse);

        [OperationContract(Name = "UpdateUserIntensityMap")]
        void Update(Guid projectId, UserIntensityMap userIntensityMap);

        [OperationContract(Name = "UpdateEnvironmentalCorrection")]
        void Update(Guid projectId, EnvironmentalCorrection environmentalCorrection);

        [OperationContract]
        void DeleteProject(Guid id);

        [OperationContract]
        void DeleteResult(Guid projectId, Guid resultId);

        [OperationContract]
        void DeleteSetup(Guid projectId, Guid setupId, bool deleteUnusedCoordinates);

        [OperationContract]
        void DeletePoint(Point p, bool deleteUnusedCoordinates);

        [OperationContract]
        void DeleteTraverse(Guid projectId, Guid id);

        [OperationContract]
        void DeleteUserIntensityMap(Guid projectId, Guid userIntensityMapId);

        [OperationContract]
        void Format(StorageLocation location);

        [OperationContract]
        Guid FullFormat(StorageLocation location);

        [OperationContract]
        BlobSliceData[] GetBlobSlices(Guid projectId);

        /// <summary>
        /// Operations returning a Stream send it as the reply body; the caller should dispose it
        /// after reading, which also closes the underlying message.
        /// </summary>
        [OperationContract]
        Stream GetBlobSliceStream(Guid projectId, Guid blobSliceId);

        /// <summary>
        /// Returns a handle that GetLineStream takes to read one line per call and that
        /// CloseScanBlob takes at the end, so a client opens, reads lines, then closes.
        /// </summary>
        [OperationContract]
        System.Guid OpenScanBlob(System.Guid projectId, System.Guid resultId);

        [OperationContract]
        System.IO.Stream GetLineStream(System.Guid blobHandle, int lineNumber);

        [OperationContract]
        void CloseScanBlob(System.Guid blobHandle);

        [OperationContract]
        Coordinate GetScanPoint(Guid projectId, Guid resultId, Direction guessDirection);

        [OperationContract]
        Preview GetPreview(PreviewRequest request);

        [OperationContract]
        DiskInfo GetDiskInfo(StorageLocation location);

        [OperationContract]
        List<StorageLocation> GetAttachedLocations();

        [OperationContract]
        Guid ImportProject(Guid projectId, IScanStore sourceScanStore);

        [OperationContract]
        bool Cancel(Guid token);

        /// <summary>
        /// Both tokens come back through out parameters, so they exist only once the call has
        /// returned; they fit the Guid parameters of GetProgress and Cancel.
        /// </summary>
        [OperationContract]
        void CloneProject(Guid projectId, StorageLocation destLocation, bool cleanDestination, out Guid progressToken, out Guid subProgressToken);

        [OperationContract]
        Progress GetProgress(Guid token);

        [OperationContract]
        string[] GetAllFilenames();

        [OperationContract]
        Stream GetFileStream(string filePath);

        [OperationContract]
        Stream GetLwpoSliceStream(Guid projectId, Guid sliceId);

        [OperationContract]
        Result GetResult(Guid projectId, Guid resultId);

        [OperationContract]
        IEnumerable<Tag> GetProjectTags(Guid projectId);

        [OperationContract]
        IEnumerable<Tag> GetSetupTags(Guid projectId, Guid setupId);

        [OperationContract]
        Thumbnail GetThumbnail(Guid projectId, Guid thumbnailId);

        [OperationContract]
        IEnumerable<Bundle> GetBundles(Guid projectId);

        [OperationContract]
        IEnumerable<Guid> GetSetupsInBundle(Guid projectId, Guid bundleId);

        [OperationContract]
        IEnumerable<Link> GetLinks(Guid projectId);

        [OperationContract]
        Matrix GetSetupPose(Guid projectId, Guid setupId);

        [OperationContract]
        IEnumerable<Guid> GetLwpoSliceIds(Guid projectId, Guid setupId);

        [OperationContract]
        LwpoType GetLwpoSliceType(Guid projectId, Guid sliceId);

        /// <summary>
        /// Nullable result: null is a possible answer and must be checked before use.
        /// </summary>
        [OperationContract]
        double? GetMedianDistanceToWindow(Guid projectId, Guid resultId, HxWindow selectedWindow);

        [OperationContract]
        bool ChangeTraverseInstrumentHeight(Guid projectId, Guid setupId, double newHeightOverPoint);

        [OperationContract]
        bool ChangeTraverseTargetHeight(Guid projectId, Guid targetScanResultId, double newTargetHeight);

        [OperationContract]
        bool ChangePointName(Guid projectId, Guid pointId, string newName);

        /// <summary>
        /// Takes an offset and a block size, so a client can fetch a blob over several calls
        /// instead of in one message.
        /// </summary>
        [OperationContract]
        BlobData GetBlobData(Guid projectId, Guid blobId, int offset, int blockSize);
    }
}
