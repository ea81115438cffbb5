namespace Alrinor.Scanning.Data
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Data abstraction of Thumbnails in the data domain.
    /// </summary>
    [DataContract]
    public class Thumbnail
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Thumbnail"/> class.
        /// </summary>
        /// <param name="projectId">The ProjectId.</param>
        /// <param name="thumbnailType">The thumbnail Type</param>
        /// <param name="codecFormat">The codec Format</param>
        public Thumbnail( Guid projectId, ThumbnailType thumbnailType, int codecFormat )
        {
            // A new thumbnail always gets a new Id and no blob yet; the blob is set later through
            // BlobData.
            this.Id = Guid.NewGuid();
            this.ProjectId = projectId;
            this.ThumbnailType = thumbnailType;
            this.CodecFormat = codecFormat;

            this.BlobData = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Thumbnail"/> class.
        /// </summary>
        /// <param name="id">The Id.</param>
        /// <param name="projectId">The ProjectId.</param>
        /// <param name="thumbnailType">The thumbnail Type</param>
        /// <param name="codecFormat">The codec Format</param>
        internal Thumbnail( Guid id, Guid projectId, ThumbnailType thumbnailType, int codecFormat, BlobSliceData blobData )
        {
            this.Id = id;
            this.ProjectId = projectId;
            this.ThumbnailType = thumbnailType;
            this.CodecFormat = codecFormat;
            
            this.BlobData = blobData;
        }

        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>
        /// The Id.
        /// </value>
        [DataMember]
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets or sets the ProjectId.
        /// </summary>
        /// <value>
        /// The ProjectId.
        /// </value>
        [DataMember]
        public Guid ProjectId { get; private set; }

        /// <summary>
        /// Gets or sets the thumbnail Type.
        /// </summary>
        /// <value>
        /// The thumbnail Type.
        /// </value>
        [DataMember]
        public ThumbnailType ThumbnailType { get; private set; }

        /// <summary>
        /// Gets or sets the codec Format.
        /// </summary>
        /// <value>
        /// The codec Format.
        /// </value>
        [DataMember]
        public int CodecFormat { get; private set; }

        /// <summary>
        /// Gets or sets the blob data.
        /// </summary>
        [DataMember]
        public BlobSliceData BlobData { get; set; }
    }
}
