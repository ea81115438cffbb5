/*
 * Describes one lookup table file as a serializable record. The caller supplies the file name and
 * size. The constructor derives the scan resolution, cubemap resolution, azimuth step and
 * temperature by decoding the name with PiCiLookupTableDecoderExtensions.DecodeLookupTableName.
 * Every setter is private, so all values are fixed once the object is built, and the DataMember
 * attributes carry them through data contract serialization.
 */
using System.Runtime.Serialization;
using Alrinor.Scanning.Measurement;
using Alrinor.Scanning.Measurement.Decoders;

namespace Alrinor.Scanning.Control
{
    /// <summary>
    /// Because the class is marked DataContract, only the members marked DataMember below are
    /// written and read during serialization.
    /// </summary>
    [DataContract]
    public class LookupTableFileInfo
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LookupTableFileInfo(string fileName, long fileSize)
        {
            // The name is stored as given and the size is taken from the caller without any check.
            // No derived value depends on the file's content, only on its name.
            FileName = fileName;
            FileSize = fileSize;
            // Every remaining property comes from this one decoded value, so a name that the
            // decoder reads differently changes all of them together.
            LookupTableInfo info = PiCiLookupTableDecoderExtensions.DecodeLookupTableName(fileName);
            ScanResolutionAt10M = info.ScanResolution;
            CubemapResolution = info.CubemapResolution;
            AzStep = info.AzimuthStep;
            this.Temperature = info.Temperature;
        }

        [DataMember]
        public string FileName { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get; 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set; }

        [DataMember]
        public long FileSize { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get; 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set; }

        [DataMember]
        public double ScanResolutionAt10M { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get; 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set; }

        [DataMember]
        public int CubemapResolution { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get; 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set; }

        [DataMember]
        public int AzStep { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get; 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set; }

        [DataMember]
        public LookupTableTemperature Temperature { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get; 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]private set; }

    }
}
