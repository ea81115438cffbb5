using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;
using Alrinor.Scanning.Data;
using Alrinor.Scanning.Control;

namespace Alrinor.Scanning
{
    ///<summary>
    ///</summary>
    [MessageContract]
    public class BinaryData
    {
        #region [MsgContract] Message data - header

        /// <summary>
        /// Header fields identify and order a data chunk; the payload travels alone in the streamed
        /// body.
        /// </summary>
        [MessageHeader]
        public Guid ResultId;

        [MessageHeader]
        public BinaryType BinaryType;

        [MessageHeader]
        public int Session;

        [MessageHeader]
        public Int16 Pass;

        [MessageHeader]
        public int LineNumber;

        [MessageHeader]
        public long TimeStampBegin;

        [MessageHeader]
        public long TimeStampEnd;

        [MessageHeader]
        public int Size;

        #endregion

        #region [MsgContract] Message data - body

        /// <summary>
        /// A streamed body has to be the only body member, so all metadata is sent as headers.
        /// </summary>
        [MessageBodyMember]
        public Stream Data;

        #endregion
    }
}

//---

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// This class is a serializable container for the information stored
    /// within the ScanServices blobs.
    /// It contains the Id which is used for reference within the serialized ActivityGroup
    /// the actual path within the memory mapped files and the length.
    /// <see cref="Alrinor.Scanning.Data.BlobDataSlice"/>
    /// <see cref="Alrinor.Scanning.Data.BlobMapping"/>
    /// </summary>
    [DataContract]
    public class BlobSliceData
    {
        Guid _BlobSliceId;
        BinaryType _BinaryType;
        string _Path;
        long _Length;

        /// <summary>
        /// Creates a valid BolbSliceData, that can be embedded into the ActivityGroup/Activities.
        /// </summary>
        /// <param name="blobId">the id of the blob</param>
        /// <param name="binaryType">the type of the blob</param>
        /// <param name="path">the path (relative) associated with the blob. This path is concatenated
        /// with the relative projectpath.</param>
        public BlobSliceData(Guid blobId, BinaryType binaryType, string path)
        {
            // Length is not set here; it stays 0 until UpdateLength finds the file.
            BinaryType = binaryType;
            BlobSliceId = blobId;
            Path = path;
        }

        /// <summary>
        /// Gets the unique Identifier within the
        /// <see cref="ActivityGroup"/> and the actual dataproviding blob.
        /// </summary>
        [DataMember]
        public Guid BlobSliceId
        {
            get { return _BlobSliceId; }
            internal set { _BlobSliceId = value; }
        }

        /// <summary>
        /// Gets the BinaryType of the actual blob. <see cref="BinaryData.BinaryType"/>.
        /// </summary>
        [DataMember]
        public BinaryType BinaryType
        {
            get { return _BinaryType; }
            internal set { _BinaryType = value; }
        }

        /// <summary>
        /// Gets the actual relative path within the
        /// <see cref="ActivityGroup"/> and the actual blob.
        /// </summary>
        [DataMember]
        public string Path
        {
            get { return _Path; }
            set { _Path = value; }
        }

        /// <summary>
        /// Gets the length of the blob
        /// </summary>
        [DataMember]
        public long Length
        {
            get { return _Length; }
            set { _Length = value; }
        }

        /// <summary>
        /// This method stats the actual MemoryMappedFile. If the File exists then the FileLength
        /// gets store into the Lenght property.
        /// </summary>
        /// <param name="projectPath">the projectpath</param>
        public void UpdateLength(string projectPath)
        {
            // Path is combined with projectPath; if Path is rooted, Combine returns it unchanged.
            string tempPath = System.IO.Path.Combine(projectPath, this.Path);
            // A missing file leaves the earlier Length in place rather than resetting it to zero.
            if (File.Exists(tempPath))
            {
                Length = new FileInfo(tempPath).Length;
            }
        }
    }
}

//---

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// class to indicate a preview object that can be used to preview a given Activity
    /// e.g. using in a central work area
    /// </summary>
    [MessageContract]
    public class Preview
    {
        /// <summary>
        /// Built lazily from the header fields the first time Window is read, and cached after
        /// that.
        /// </summary>
        private HxWindow _Window;

        private byte[] _DataContainer;

        private double _CenterAz;
        private double _CenterEl;
        private double _DeltaAz;
        private double _DeltaEl;
        private double _Zoom;

        private int _Width;
        private int _Height;

        /// <summary>
        /// Stores the CenterAz property.
        /// </summary>
        [MessageHeader]
        private double CenterAz
        {
            get { return _CenterAz; }
            set { _CenterAz = value; }
        }

        /// <summary>
        /// Stores the CenterEl property.
        /// </summary>
        [MessageHeader]
        private double CenterEl
        {
            get { return _CenterEl; }
            set { _CenterEl = value; }
        }

        /// <summary>
        /// Stores the DeltaAz property.
        /// </summary>
        [MessageHeader]
        private double DeltaAz
        {
            get { return _DeltaAz; }
            set { _DeltaAz = value; }
        }

        /// <summary>
        /// Stores the DeltaEl property.
        /// </summary>
        [MessageHeader]
        private double DeltaEl
        {
            get { return _DeltaEl; }
            set { _DeltaEl = value; }
        }

        /// <summary>
        /// Gets the zoom factor of the preview.
        /// </summary>
        [MessageHeader]
        public double Zoom
        {
            get { return _Zoom; }
            private set { _Zoom = value; }
        }

        /// <summary>
        /// Gets the width of the previewed data in pixels.
        /// </summary>
        [MessageHeader]
        public int Width
        {
            get { return _Width; }
            internal set { _Width = value; }
        }

        /// <summary>
        /// Gets the height of the previewed data in pixels.
        /// </summary>
        [MessageHeader]
        public int Height
        {
            get { return _Height; }
            internal set { _Height = value; }
        }


        /// <summary>
        /// Gets window corresponding to the CenterAz, CenterEl, DeltaAz and DeltaEl members
        /// </summary>
        public HxWindow Window
        {
            get
            {
                // A DeltaAz of -1 marks a preview with no window, so Window then stays null.
                if (_Window == null && _DeltaAz != -1.0)
                {
                    _Window = new HxWindow(_CenterAz, _CenterEl, _DeltaAz, _DeltaEl);
                }
                return _Window;
            }
        }

        /// <summary>
        /// Public serialization friendly constructor
        /// </summary>
        public Preview()
        {
        }

        /// <summary>
        /// Main constructor for Preview
        /// </summary>
        /// <param name="wnd">region (in angles) preview corresponds to (or null)</param>
        /// <param name="zoom">scale factor (labeled) or -1</param>
        /// <param name="width">pixel width of preview</param>
        /// <param name="height">pixel height of preview</param>
        /// <param name="data">array of uint32 values of the following format: (r &lt;&lt; 16) | (g &lt;&lt; 8) | (b &lt;&lt; 0)</param>
        public Preview(HxWindow wnd, double zoom, int width, int height, byte[] data)
        {
            _DataContainer = data;

            if (wnd != null)
            {
                this._CenterAz = wnd.Center.Az;
                this._CenterEl = wnd.Center.El;
                this._DeltaAz = wnd.DeltaAz;
                this._DeltaEl = wnd.DeltaEl;
            }
            else
            {
                // -1 is the marker for "no window" that the Window getter checks for.
                this._DeltaAz = -1.0;
                this._DeltaEl = -1.0;
            }
            this._Zoom = zoom;

            _Width = width;
            _Height = height;
        }

        [MessageBodyMember]
        byte[] _Data
        {
            // An empty array is sent in place of null, so the body member is never null.
            get { return _DataContainer ?? new byte[0]; }
            set { _DataContainer = value; }
        }

        /// <summary>
        /// Gets the raw Preview data
        /// </summary>
        public byte[] Data
        {
            get { return _Data; }
            internal set { _Data = value; }
        }
    }
}
