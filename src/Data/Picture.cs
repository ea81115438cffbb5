using System;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// A datacontract providing the camera and image data of a single picture.
    /// </summary>
    [DataContract]
    public class Picture
    {
        /// <summary>
        /// Id reference to the associated result
        /// </summary>
        [DataMember]
        public Guid ResultId { get; private set; }

        /// <summary>
        /// Index of the picture.
        /// </summary>
        [DataMember]
        public int Index { get; private set; }

        /// <summary>
        /// Direction of the camera center
        /// </summary>
        [DataMember]
        public SensorDirection Center { get; internal set; }

        /// <summary>
        /// Capture face used for the part of the picture
        /// </summary>
        [DataMember]
        public Face CaptureFace { get; internal set; }

        /// <summary>
        /// Used exposure time.
        /// </summary>
        [DataMember]
        public int ExposureTime { get; internal set; }

        /// <summary>
        /// Height (v aka rows) of picture.
        /// </summary>
        [DataMember]
        public int Height { get; internal set; }

        /// <summary>
        /// Width (u aka columns) of picture.
        /// </summary>
        [DataMember]
        public int Width { get; internal set; }

        /// <summary>
        /// Name of the picture.
        /// </summary>
        [DataMember]
        public string Name { get; internal set; }

        /// <summary>
        /// Pixel data compression flag
        /// </summary>
        [DataMember]
        public bool IsCompressed { get; internal set; }

        /// <summary>
        /// Timestamp of the picture.
        /// </summary>
        [DataMember]
        public long Timestamp { get; internal set; }

        /// <summary>
        /// The picture as a sliced blob.
        /// </summary>
        [DataMember]
        public BlobSliceData Blob {  get; private set; }

        /// <summary>
        /// Exterior orientation of the camera.
        /// </summary>
        [DataMember]
        public ExteriorOrientation Outer { get; internal set; }

        /// <summary>
        /// Interior orientation of the camera.
        /// </summary>
        [DataMember]
        public InteriorOrientation Inner { get; internal set; }

        /// <summary>
        /// Camera gains during capture.
        /// </summary>
        [DataMember]
        public CameraGains Gains { get; internal set; }

        /// <summary>
        /// Flag indicating hdr image
        /// </summary>
        [DataMember]
        public bool IsHdr { get; internal set; }

        /// <summary>
        /// The three private-setter members (ResultId, Index, Blob) can only be set here, so they
        /// stay fixed for the object's life. The remaining members have internal setters and are
        /// filled in later from inside this assembly. Until then they hold their defaults: null for
        /// references, zero or false for numbers and flags. DataContractSerializer does not run
        /// this constructor when it deserializes, so values read from the stream are never passed
        /// through it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Picture(Guid resultId, int index, BlobSliceData blob)
        {
            this.ResultId = resultId;
            this.Index = index;
            // The blob is stored as given, with no null check or copy. Width, Height and
            // IsCompressed are never checked against it here.
            this.Blob = blob;
        }
    }
}
