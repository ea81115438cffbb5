using System;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Summary of a stored project, as the scan store lists it (IScanStore.GetProjects,
    /// GetProjectInfo; IControlScanStore.GetProjectInfo). Filled by the store.
    /// </summary>
    [DataContract]
    public class ProjectInfo : IProjectInfo
    {
        [DataMember]
        public Guid Id { get; private set; }
        [DataMember]
        public string Name { get; private set; }
        [DataMember]
        public long Size { get; private set; }
        [DataMember]
        public int NumberOfControlPoints { get; private set; }
        [DataMember]
        public StorageLocation Location { get; private set; }
        [DataMember]
        public Version DataSetVersion { get; private set; }
        [DataMember]
        public ScannerType ScannerType { get; private set; }
        [DataMember]
        public uint ModificationIndex { get; private set; }
    }
}
