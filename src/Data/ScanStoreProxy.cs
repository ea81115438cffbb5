/*
 * Wraps a remote scan store made by ScanStoreFactory for one address and passes nearly every
 * IScanStore call straight to it. The constructor connects and reads the store version once.
 * IsFastDataTransferSupported checks that cached version and whether the store is a WCF
 * communication object. When it holds, GetBlobSliceStream, GetFileStream and GetLwpoSliceStream
 * skip the forwarded call. Each opens a plain TCP connection to the same host on the binary RPC
 * port, writes a short fixed header and the request arguments, and hands the raw network stream
 * back to the caller. The DiskInfoChanged event keeps its handlers in a field updated by lock-free
 * compare-and-swap loops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using Alrinor.Scanning.Measurement;
using Alrinor.Scanning.Mathematics;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// notes:
    ///   - this class might be removed from WCF design in future versions
    ///     => avoid doing WCF-specific stuff such as highly specialized exception handling in this class
    ///   - WCF timeout "holes"
    ///     => current traversal can take more than a minute -- is is documented to throw a "TimeoutExpired"
    ///        exception, implying that any further attempt would succeed. As you can see in the code below 
    ///        we are not implementing a 'timeout retry pattern' for the time beeing.
    /// </summary>
    public class ScanStoreProxy : IScanStore
    {
        /// <summary>
        /// Address given to the constructor, kept because the fast-transfer methods reuse it as the
        /// TCP host name for the direct socket connection.
        /// </summary>
        private readonly string m_scanStoreUri;
        /// <summary>
        /// Remote store that every forwarded call goes to; it is set once in the constructor and
        /// never replaced, so this class does not rebuild a broken connection.
        /// </summary>
        private readonly IScanStore m_scanStore;
        /// <summary>
        /// Version read once at construction and relied on by IsFastDataTransferSupported.
        /// GetScanStoreVersion asks the store again on each call, so the two can differ if the
        /// store changes after this proxy is built.
        /// </summary>
        private readonly Version m_scanStoreVersion;

        /// <summary>
        /// True only when the cached version is 1.50.583 or later and the store object is an
        /// ICommunicationObject. The three fast-transfer methods check it on every call to choose
        /// between a direct socket and the forwarded call.
        /// </summary>
        public bool IsFastDataTransferSupported
        {
            // NoInlining keeps this accessor, like every member here, as a separate method, so it
            // shows as its own frame in stack traces.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Version(1, 50) leaves the build undefined (-1), which compares below any defined
                // build, so 1.49.9999 returns false here while 1.50.0 goes on to the next check.
                if (m_scanStoreVersion < new Version(1, 50))
                    return false;
                // Example: 1.50.582 is below 1.50.583 and returns false; 1.50.583 and 1.51.0 both
                // pass.
                if (m_scanStoreVersion < new Version(1, 50, 583))
                    return false; // ScanStore communication protocol changed
                // The direct channel is used only when the store is a WCF communication object;
                // any other store is served through the forwarded calls.
                if (!(m_scanStore is ICommunicationObject))
                    return false; // Most stupid case, possible if we decide to remove WCF infrastructure
                                  // and handle ScanStore locally. Then we should use faster local communication in the first place.
                return true;
            }
        }

        /// <summary>
        /// Connects through ScanStoreFactory on the default net.tcp port and at once makes a remote
        /// version call, so building the proxy needs a reachable store. Nothing here catches
        /// failures, so an exception from the factory or the version call leaves the constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ScanStoreProxy(string address)
        {
            m_scanStoreUri = address;
            m_scanStore = ScanStoreFactory.Create(address, ScanStoreConnection.DefaultNetTcpPort);
            m_scanStoreVersion = m_scanStore.GetScanStoreVersion();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string[] GetUri()
        {
            // Forwarded unchanged, like the other pass-through members; results and exceptions
            // come straight from the wrapped store.
            return m_scanStore.GetUri();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Version GetScanStoreVersion()
        {
            return m_scanStore.GetScanStoreVersion();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Version GetDataSetVersion()
        {
            return m_scanStore.GetDataSetVersion();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ProjectInfo> GetProjects()
        {
            return m_scanStore.GetProjects();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProjectInfo GetProjectInfo(Guid id)
        {
            return m_scanStore.GetProjectInfo(id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Project GetProject(Guid id)
        {
            return m_scanStore.GetProject(id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Result[] GetResults(Guid projectId, Guid setupId)
        {
            return m_scanStore.GetResults(projectId, setupId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Result[] GetWritableResults(Guid projectId, Guid setupId)
        {
            return m_scanStore.GetWritableResults(projectId, setupId);
        }

        /// <summary>
        /// resultIds is passed on as given; this method does not check for a null or empty array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Result[] GetListedResults(Guid projectId, Guid setupId, int[] resultIds)
        {
            return m_scanStore.GetListedResults(projectId, setupId, resultIds);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetNoOfResults(Guid projectId, Guid setupId)
        {
            return m_scanStore.GetNoOfResults(projectId, setupId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Setup GetSetup(Guid projectId, Guid setupId)
        {
            return m_scanStore.GetSetup(projectId, setupId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Backsight[] GetBacksights(Guid projectId, Guid setupId)
        {
            return m_scanStore.GetBacksights(projectId, setupId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetSetupReport(Guid projectId, Guid setupId)
        {
            return m_scanStore.GetSetupReport(projectId, setupId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Activity GetActivity(Guid projectId, Guid activityId)
        {
            return m_scanStore.GetActivity(projectId, activityId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Point[] GetPoints(Guid projectId, int startIndex, int count)
        {
            // startIndex and count are passed on without range checks, so the caller does any
            // paging through points.
            return m_scanStore.GetPoints(projectId, startIndex, count);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Point GetPoint(Guid projectId, Guid pointId)
        {
            return m_scanStore.GetPoint(projectId, pointId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserIntensityMap[] GetUserIntensityMaps(Guid projectId)
        {
            return m_scanStore.GetUserIntensityMaps(projectId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EnvironmentalCorrection GetCurrentEnvironmentalCorrection(Guid projectId)
        {
            return m_scanStore.GetCurrentEnvironmentalCorrection(projectId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(Project project)
        {
            m_scanStore.Update(project);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(Point point)
        {
            m_scanStore.Update(point);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(Point[] points)
        {
            m_scanStore.Update(points);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(Result result)
        {
            m_scanStore.Update(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(Setup setup)
        {
            m_scanStore.Update(setup);
        }

        /// <summary>
        /// The setup result and the back sight pairs go to the store together in one call, not
        /// through separate Update calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveSetup(CalculateSetupResult setupResult, Tuple<TargetScanResult, Point>[] backSightResults)
        {
            m_scanStore.SaveSetup(setupResult, backSightResults);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(Traverse traverse)
        {
            m_scanStore.Update(traverse);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(Guid projectId, UserIntensityMap userIntensityMap)
        {
            m_scanStore.Update(projectId, userIntensityMap);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Update(Guid projectId, EnvironmentalCorrection environmentalCorrection)
        {
            m_scanStore.Update(projectId, environmentalCorrection);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteProject(Guid id)
        {
            m_scanStore.DeleteProject(id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteResult(Guid projectId, Guid resultId)
        {
            m_scanStore.DeleteResult(projectId, resultId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteSetup(Guid projectId, Guid setupId, bool deleteUnusedCoordinates)
        {
            // deleteUnusedCoordinates is forwarded as is; this proxy deletes nothing itself.
            m_scanStore.DeleteSetup(projectId, setupId, deleteUnusedCoordinates);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeletePoint(Point p, bool deleteUnusedCoordinates)
        {
            m_scanStore.DeletePoint(p, deleteUnusedCoordinates);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteTraverse(Guid projectId, Guid id)
        {
            m_scanStore.DeleteTraverse(projectId, id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteUserIntensityMap(Guid projectId, Guid userIntensityMapId)
        {
            m_scanStore.DeleteUserIntensityMap(projectId, userIntensityMapId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Format(StorageLocation location)
        {
            m_scanStore.Format(location);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Guid FullFormat(StorageLocation location)
        {
            return m_scanStore.FullFormat(location);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BlobSliceData[] GetBlobSlices(Guid projectId)
        {
            return m_scanStore.GetBlobSlices(projectId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream GetBlobSliceStream(Guid projectId, Guid blobSliceId)
        {
            if (IsFastDataTransferSupported)
            {
                // Fixed 8-byte marker that opens every direct request. GetFileStream and
                // GetLwpoSliceStream write the same value, so it must stay identical in all three
                // methods.
                const ulong magic = 0x11223344556677ul;
                var tc = new TcpClient();
                // The 2 MiB receive buffer is set before connecting, so it is in place for the
                // large transfer that follows.
                tc.Client.ReceiveBufferSize = 1024 * 1024 * 2;
                // m_scanStoreUri is used here as a host name for the socket. The same string is
                // given to ScanStoreFactory, so it must work both as the WCF address and as a
                // resolvable host. The direct channel always uses the default binary RPC port, whatever port the
                // WCF endpoint uses.
                tc.Connect(m_scanStoreUri, ScanStoreConnection.DefaultBinaryRpcPort);
                // Header layout, written by BinaryWriter in little-endian order: an 8-byte marker,
                // the 2-byte protocol version 1, a 2-byte method code, then the request arguments.
                var ns = tc.GetStream();
                var bw = new BinaryWriter(ns);
                bw.Write(magic);
                bw.Write((ushort)1); // Version
                bw.Write((ushort)ScanStoreBinaryRpc.MethodType.GetBlobSlice); // Function


                // Each Guid goes out as its 16-byte array, so the whole request is 8 + 2 + 2 + 16
                // + 16 = 44 bytes.
                bw.Write(projectId.ToByteArray());
                bw.Write(blobSliceId.ToByteArray());
                // Flush pushes the request to the socket before the stream is returned. The writer
                // is not disposed, because disposing a BinaryWriter by default closes the network
                // stream the caller still needs.
                bw.Flush();
                // The caller gets the raw NetworkStream and reads the reply from it. This class
                // keeps no reference to the TcpClient, so closing the returned stream is left to
                // the caller.
                return ns;
            }

            // Used when the fast path is not supported: the same data comes through the forwarded
            // call.
            return m_scanStore.GetBlobSliceStream(projectId, blobSliceId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public System.Guid OpenScanBlob(System.Guid projectId, System.Guid resultId)
        {
            // The handle returned here is what GetLineStream and CloseScanBlob take. This proxy
            // keeps no record of open handles, so the caller must close them.
            return m_scanStore.OpenScanBlob(projectId, resultId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public System.IO.Stream GetLineStream(System.Guid blobHandle, int lineNumber)
        {
            return m_scanStore.GetLineStream(blobHandle, lineNumber);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseScanBlob(System.Guid blobHandle)
        {
            m_scanStore.CloseScanBlob(blobHandle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Coordinate GetScanPoint(Guid projectId, Guid resultId, Direction guessDirection)
        {
            return m_scanStore.GetScanPoint(projectId, resultId, guessDirection);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Preview GetPreview(PreviewRequest request)
        {
            return m_scanStore.GetPreview(request);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DiskInfo GetDiskInfo(StorageLocation location)
        {
            return m_scanStore.GetDiskInfo(location);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StorageLocation> GetAttachedLocations()
        {
            return m_scanStore.GetAttachedLocations();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Guid ImportProject(Guid projectId, IScanStore sourceScanStore)
        {
            return m_scanStore.ImportProject(projectId, sourceScanStore);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Cancel(Guid token)
        {
            return m_scanStore.Cancel(token);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloneProject(Guid projectId, StorageLocation destLocation, bool cleanDestination, out Guid progressToken, out Guid subProgressToken)
        {
            m_scanStore.CloneProject(projectId, destLocation, cleanDestination, out progressToken, out subProgressToken);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Progress GetProgress(Guid token)
        {
            return m_scanStore.GetProgress(token);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string[] GetAllFilenames()
        {
            return m_scanStore.GetAllFilenames();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream GetFileStream(string filePath)
        {
            if (IsFastDataTransferSupported)
            {
                const ulong magic = 0x11223344556677ul;
                // Same connection setup as GetBlobSliceStream, written as an object initializer.
                var tc = new TcpClient{ Client = { ReceiveBufferSize = 1024 * 1024 * 2 }}; // Large transfers needs large buffer
                tc.Connect(m_scanStoreUri, ScanStoreConnection.DefaultBinaryRpcPort);
                var ns = tc.GetStream();
                var bw = new BinaryWriter(ns);
                bw.Write(magic);
                bw.Write((ushort)1); // Version
                bw.Write((ushort)ScanStoreBinaryRpc.MethodType.GetFileSlice); // Function
                // BinaryWriter.Write(string) sends a 7-bit encoded length prefix followed by the
                // UTF-8 bytes. For example, a 5-character ASCII path adds 1 + 5 bytes after the
                // 12-byte header.
                bw.Write(filePath);
                bw.Flush();
                return ns;
            }

            return m_scanStore.GetFileStream(filePath);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Stream GetLwpoSliceStream(Guid projectId, Guid sliceId)
        {
            if (IsFastDataTransferSupported)
            {
                // Same marker, version and argument layout as GetBlobSliceStream, including the
                // method code written below, so this request is also 44 bytes.
                const ulong magic = 0x11223344556677ul;
                var tc = new TcpClient();
                tc.Client.ReceiveBufferSize = 1024 * 1024 * 2;
                tc.Connect(m_scanStoreUri, ScanStoreConnection.DefaultBinaryRpcPort);
                var ns = tc.GetStream();
                var bw = new BinaryWriter(ns);
                bw.Write(magic);
                bw.Write((ushort)1); // Version
                bw.Write((ushort)ScanStoreBinaryRpc.MethodType.GetBlobSlice); // Function

                bw.Write(projectId.ToByteArray());
                bw.Write(sliceId.ToByteArray());
                bw.Flush();
                return ns;
            }

            // Used when the fast path is not supported: the slice comes through the forwarded
            // call.
            return m_scanStore.GetLwpoSliceStream(projectId, sliceId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Result GetResult(Guid projectId, Guid resultId)
        {
            return m_scanStore.GetResult(projectId, resultId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<Tag> GetProjectTags(Guid projectId)
        {
            return m_scanStore.GetProjectTags(projectId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<Tag> GetSetupTags(Guid projectId, Guid setupId)
        {
            return m_scanStore.GetSetupTags(projectId, setupId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Thumbnail GetThumbnail(Guid projectId, Guid thumbnailId)
        {
            return m_scanStore.GetThumbnail(projectId, thumbnailId);
        }

        /// <summary>
        /// Backing delegate for DiskInfoChanged. It changes only through the compare-and-swap loops
        /// below and is read once into a local when the event is raised.
        /// </summary>
        private EventHandler<DiskInfoChangedEventArgs> m_DiskInfoChanged;
        public event EventHandler<DiskInfoChangedEventArgs> DiskInfoChanged
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // Reads the current handler list, builds a combined copy and swaps it in only if
                // the field still holds the value that was read. If another thread changed it in
                // between, CompareExchange returns that newer value and the loop retries with it,
                // so no subscription is lost.
                EventHandler<DiskInfoChangedEventArgs> prevHandler = m_DiskInfoChanged;
                EventHandler<DiskInfoChangedEventArgs> comparand;
                do
                {
                    comparand = prevHandler;
                    // Delegate.Combine with a null current list returns value itself, so the first
                    // subscriber needs no special case.
                    var newHandler = (EventHandler<DiskInfoChangedEventArgs>)System.Delegate.Combine(comparand, value);
                    prevHandler = Interlocked.CompareExchange(ref m_DiskInfoChanged, newHandler, comparand);
                } while (!ReferenceEquals(prevHandler, comparand));
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                // Same retry loop as add, using Delegate.Remove. Removing the last handler leaves
                // the field null, and removing a handler that is not present leaves the list
                // unchanged.
                EventHandler<DiskInfoChangedEventArgs> prevHandler = m_DiskInfoChanged;
                EventHandler<DiskInfoChangedEventArgs> comparand;
                do
                {
                    comparand = prevHandler;
                    var newHandler = (EventHandler<DiskInfoChangedEventArgs>)System.Delegate.Remove(comparand, value);
                    prevHandler = Interlocked.CompareExchange(ref m_DiskInfoChanged, newHandler, comparand);
                } while (!ReferenceEquals(prevHandler, comparand));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<Bundle> GetBundles(Guid projectId)
        {
            return m_scanStore.GetBundles(projectId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<Guid> GetSetupsInBundle(Guid projectId, Guid bundleId)
        {
            return m_scanStore.GetSetupsInBundle(projectId, bundleId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<Link> GetLinks(Guid projectId)
        {
            return m_scanStore.GetLinks(projectId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Matrix GetSetupPose(Guid projectId, Guid setupId)
        {
            return m_scanStore.GetSetupPose(projectId, setupId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<Guid> GetLwpoSliceIds(Guid projectId, Guid setupId)
        {
            return m_scanStore.GetLwpoSliceIds(projectId, setupId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LwpoType GetLwpoSliceType(Guid projectId, Guid sliceId)
        {
            return m_scanStore.GetLwpoSliceType(projectId, sliceId);
        }

        /// <summary>
        /// The nullable result is passed back exactly as the store returns it, so callers must
        /// handle null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double? GetMedianDistanceToWindow(Guid projectId, Guid resultId, HxWindow selectedWindow)
        {
            return m_scanStore.GetMedianDistanceToWindow(projectId, resultId, selectedWindow);
        }

        /// <summary>
        /// The bool result comes from the store; this proxy neither throws nor retries when it is
        /// false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ChangeTraverseInstrumentHeight(Guid projectId, Guid setupId, double newHeightOverPoint)
        {
            return m_scanStore.ChangeTraverseInstrumentHeight(projectId, setupId, newHeightOverPoint);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ChangeTraverseTargetHeight(Guid projectId, Guid targetScanResultId, double newTargetHeight)
        {
            return m_scanStore.ChangeTraverseTargetHeight(projectId, targetScanResultId, newTargetHeight);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ChangePointName(Guid projectId, Guid pointId, string newName)
        {
            return m_scanStore.ChangePointName(projectId, pointId, newName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BlobData GetBlobData(Guid projectId, Guid blobId, int offset, int blockSize)
        {
            // offset and blockSize are forwarded without range checks, so the caller drives
            // block-wise reads.
            return m_scanStore.GetBlobData(projectId, blobId, offset, blockSize);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnDiskInfoChanged(DiskInfoChangedEventArgs e)
        {
            // Copying the field into a local first means a concurrent remove that sets the field
            // to null between the check and the call cannot cause a NullReferenceException.
            // Handlers run on the calling thread with this proxy as the sender.
            var h = m_DiskInfoChanged;
            if (h != null)
                h(this, e);
        }

    }
}
