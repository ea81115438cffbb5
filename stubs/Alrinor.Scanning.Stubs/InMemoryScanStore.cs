// Stand-in for the scanner's scan store (a device, reached over WCF), for tests only. It keeps
// the setups it is given in memory and answers GetSetup from them; every other member throws
// NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alrinor.Scanning.Data;
using Alrinor.Scanning.Mathematics;

namespace Alrinor.Scanning.Stubs
{
    public class InMemoryScanStore : IScanStore
    {
        private readonly List<Setup> setups = new List<Setup>();

        public void Add(Setup setup)
        {
            setups.Add(setup);
        }

        public Setup GetSetup(Guid projectId, Guid setupId)
        {
            return setups.FirstOrDefault(s => s.ProjectId == projectId && s.Id == setupId);
        }

        public string[] GetUri() { throw new NotSupportedException(); }
        public Version GetScanStoreVersion() { throw new NotSupportedException(); }
        public Version GetDataSetVersion() { throw new NotSupportedException(); }
        public IEnumerable<ProjectInfo> GetProjects() { throw new NotSupportedException(); }
        public ProjectInfo GetProjectInfo(Guid id) { throw new NotSupportedException(); }
        public Project GetProject(Guid id) { throw new NotSupportedException(); }
        public Result[] GetResults(Guid projectId, Guid setupId) { throw new NotSupportedException(); }
        public Result[] GetWritableResults(Guid projectId, Guid setupId) { throw new NotSupportedException(); }
        public Result[] GetListedResults(Guid projectId, Guid setupId, int[] resultIds) { throw new NotSupportedException(); }
        public int GetNoOfResults(Guid projectId, Guid setupId) { throw new NotSupportedException(); }
        public Backsight[] GetBacksights(Guid projectId, Guid setupId) { throw new NotSupportedException(); }
        public string GetSetupReport(Guid projectId, Guid setupId) { throw new NotSupportedException(); }
        public Activity GetActivity(Guid projectId, Guid activityId) { throw new NotSupportedException(); }
        public Point[] GetPoints(Guid projectId, int startIndex, int count) { throw new NotSupportedException(); }
        public Point GetPoint(Guid projectId, Guid pointId) { throw new NotSupportedException(); }
        public UserIntensityMap[] GetUserIntensityMaps(Guid projectId) { throw new NotSupportedException(); }
        public EnvironmentalCorrection GetCurrentEnvironmentalCorrection(Guid projectId) { throw new NotSupportedException(); }
        public void Update(Project project) { throw new NotSupportedException(); }
        public void Update(Point point) { throw new NotSupportedException(); }
        public void Update(Point[] points) { throw new NotSupportedException(); }
        public void Update(Result result) { throw new NotSupportedException(); }
        public void Update(Setup setup) { throw new NotSupportedException(); }
        public void SaveSetup(CalculateSetupResult setupResult, Tuple<TargetScanResult, Point>[] backSightResults) { throw new NotSupportedException(); }
        public void Update(Traverse traverse) { throw new NotSupportedException(); }
        public void Update(Guid projectId, UserIntensityMap userIntensityMap) { throw new NotSupportedException(); }
        public void Update(Guid projectId, EnvironmentalCorrection environmentalCorrection) { throw new NotSupportedException(); }
        public void DeleteProject(Guid id) { throw new NotSupportedException(); }
        public void DeleteResult(Guid projectId, Guid resultId) { throw new NotSupportedException(); }
        public void DeleteSetup(Guid projectId, Guid setupId, bool deleteUnusedCoordinates) { throw new NotSupportedException(); }
        public void DeletePoint(Point p, bool deleteUnusedCoordinates) { throw new NotSupportedException(); }
        public void DeleteTraverse(Guid projectId, Guid id) { throw new NotSupportedException(); }
        public void DeleteUserIntensityMap(Guid projectId, Guid userIntensityMapId) { throw new NotSupportedException(); }
        public void Format(StorageLocation location) { throw new NotSupportedException(); }
        public Guid FullFormat(StorageLocation location) { throw new NotSupportedException(); }
        public BlobSliceData[] GetBlobSlices(Guid projectId) { throw new NotSupportedException(); }
        public Stream GetBlobSliceStream(Guid projectId, Guid blobSliceId) { throw new NotSupportedException(); }
        public System.Guid OpenScanBlob(System.Guid projectId, System.Guid resultId) { throw new NotSupportedException(); }
        public System.IO.Stream GetLineStream(System.Guid blobHandle, int lineNumber) { throw new NotSupportedException(); }
        public void CloseScanBlob(System.Guid blobHandle) { throw new NotSupportedException(); }
        public Coordinate GetScanPoint(Guid projectId, Guid resultId, Direction guessDirection) { throw new NotSupportedException(); }
        public Preview GetPreview(PreviewRequest request) { throw new NotSupportedException(); }
        public DiskInfo GetDiskInfo(StorageLocation location) { throw new NotSupportedException(); }
        public List<StorageLocation> GetAttachedLocations() { throw new NotSupportedException(); }
        public Guid ImportProject(Guid projectId, IScanStore sourceScanStore) { throw new NotSupportedException(); }
        public bool Cancel(Guid token) { throw new NotSupportedException(); }
        public void CloneProject(Guid projectId, StorageLocation destLocation, bool cleanDestination, out Guid progressToken, out Guid subProgressToken) { throw new NotSupportedException(); }
        public Progress GetProgress(Guid token) { throw new NotSupportedException(); }
        public string[] GetAllFilenames() { throw new NotSupportedException(); }
        public Stream GetFileStream(string filePath) { throw new NotSupportedException(); }
        public Stream GetLwpoSliceStream(Guid projectId, Guid sliceId) { throw new NotSupportedException(); }
        public Result GetResult(Guid projectId, Guid resultId) { throw new NotSupportedException(); }
        public IEnumerable<Tag> GetProjectTags(Guid projectId) { throw new NotSupportedException(); }
        public IEnumerable<Tag> GetSetupTags(Guid projectId, Guid setupId) { throw new NotSupportedException(); }
        public Thumbnail GetThumbnail(Guid projectId, Guid thumbnailId) { throw new NotSupportedException(); }
        public IEnumerable<Bundle> GetBundles(Guid projectId) { throw new NotSupportedException(); }
        public IEnumerable<Guid> GetSetupsInBundle(Guid projectId, Guid bundleId) { throw new NotSupportedException(); }
        public IEnumerable<Link> GetLinks(Guid projectId) { throw new NotSupportedException(); }
        public Matrix GetSetupPose(Guid projectId, Guid setupId) { throw new NotSupportedException(); }
        public IEnumerable<Guid> GetLwpoSliceIds(Guid projectId, Guid setupId) { throw new NotSupportedException(); }
        public LwpoType GetLwpoSliceType(Guid projectId, Guid sliceId) { throw new NotSupportedException(); }
        public double? GetMedianDistanceToWindow(Guid projectId, Guid resultId, HxWindow selectedWindow) { throw new NotSupportedException(); }
        public bool ChangeTraverseInstrumentHeight(Guid projectId, Guid setupId, double newHeightOverPoint) { throw new NotSupportedException(); }
        public bool ChangeTraverseTargetHeight(Guid projectId, Guid targetScanResultId, double newTargetHeight) { throw new NotSupportedException(); }
        public bool ChangePointName(Guid projectId, Guid pointId, string newName) { throw new NotSupportedException(); }
        public BlobData GetBlobData(Guid projectId, Guid blobId, int offset, int blockSize) { throw new NotSupportedException(); }
    }
}
