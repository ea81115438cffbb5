using System;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Class representing a Tag text and position. Tag positions are vectors in the 
    /// Coordinate system of its setup.
    /// </summary>
    [DataContract]
    public class Tag
    {
        /// <summary>
        /// Initializing a new Tag object
        /// </summary>
        /// <param name="projectId">The 16-byte unique id of the project this tag belongs to.</param>
        /// <param name="name">The name of this tag.</param>
        public Tag(Guid projectId, string name)
        {
            // Each new tag gets a fresh random id; only the mapper constructor keeps an existing
            // one.
            this.Id = Guid.NewGuid();
            // Local time, not UTC, so the stored creation time depends on the machine's time zone.
            this.Created = System.DateTime.Now;
            this.ProjectId = projectId;
            // Guid.Empty marks a tag that is not attached to any setup.
            this.SetupId = Guid.Empty;
             
            this.Name = name;
            // A new tag starts its modification counter at zero; the mapper constructor restores a
            // stored value instead.
            this.ModificationIndex = 0;

            // Guid.Empty means the tag has no thumbnail yet.
            this.ThumbnailId = Guid.Empty;
        }

        /// <summary>
        /// Initializing a new Tag object
        /// </summary>
        /// <param name="projectId">The 16-byte unique id of the project this tag belongs to.</param>
        /// <param name="setupId">Optional: The unique ID of an associated setup</param>
        /// <param name="name">The name of this tag.</param>
        public Tag(Guid projectId, Guid setupId, string name)
        {
            // Same defaults as the two-argument constructor, except the setup id is taken from the
            // caller.
            this.Id = Guid.NewGuid();
            this.Created = System.DateTime.Now;
            this.ProjectId = projectId;
            this.SetupId = setupId;

            this.Name = name;
            this.ModificationIndex = 0;

            this.ThumbnailId = Guid.Empty;
        }

        /// <summary>
        /// Internal constructor used by TagMapper 
        /// </summary>
        /// <param name="id">The unique ID of the tag</param>
        /// <param name="projectId">The 16-byte unique id of the project this tag belongs to.</param>
        /// <param name="setupId">Optional: The unique ID of an associated setup</param>
        /// <param name="name">The name of this tag.</param>
        /// <param name="description"> Optional: A multi-line textual description of this tag.</param>
        /// <param name="position">Optional: Tag position in setup coordinates.</param>
        /// <param name="created">Optional: The date and time this tag was registered</param>
        /// <param name="modificationIndex">Optional: incremental counter indicating wether element changed in database</param>
        /// <param name="thumbnailId">Optional: The unique ID of the associated tag thumbnail image</param>
        internal Tag(Guid id, Guid projectId, Guid setupId, string name, string description, 
            DateTime created, uint modificationIndex, Vector position, Guid thumbnailId,
            string mimeType, string filename, BlobSliceData blob)
        {
            // Every value is taken as given, including id, creation time and counter, so a mapped
            // tag keeps its stored identity.
            this.Id = id;
            this.ProjectId = projectId;
            this.SetupId = setupId;

            this.Name = name;
            this.Description = description;

            this.Created = created;
            this.ModificationIndex = modificationIndex;

            // Position, description, MIME type, filename and blob are set only here; the public
            // constructors leave them null.
            this.Position = position;

            this.ThumbnailId = thumbnailId;

            this.MimeType = mimeType;
            this.Filename = filename;
            this.Blob = blob;
        }

        /// <summary>
        /// The unique ID of this tag.
        /// </summary>
        [DataMember()]
        public Guid Id { get; private set; }

        /// <summary>
        /// The date and time this tag was created.
        /// </summary>
        [DataMember()]
        public System.DateTime Created { get; private set; }

        /// <summary>
        /// The 16-byte unique ID of the project this tag belongs to.
        /// </summary>
        [DataMember()]
        public Guid ProjectId { get; private set; }

        /// <summary>
        /// The 16-byte unique ID of the setup to which this tag is attached.
        /// </summary>
        [DataMember()]
        public Guid SetupId { get; private set; }

        /// <summary>
        /// An arbitrary name for this tag.
        /// </summary>
        [DataMember()]
        public string Name { get; set; }

        /// <summary>
        /// A modification counter that is incremented with each change to the properties of this object.
        /// </summary>
        [DataMember()]
        public uint ModificationIndex { get; private set; }

        /// <summary>
        /// An additional textual description of this tag coordinate.
        /// </summary>
        [DataMember()]
        public string Description { get; set; }

        /// <summary>
        /// Position of the tag in the setup's coordinate system (Optional)
        /// </summary>
        [DataMember()]
        public Vector Position { get; set; }

        /// <summary>
        /// The unique ID of the associated tag thumbnail image
        /// </summary>
        [DataMember()]
        public Guid ThumbnailId { get; set; }

        /// <summary>
        /// Serialized with the tag alongside Filename and Blob, so the attached content travels in
        /// one contract.
        /// </summary>
        [DataMember()]
        public string MimeType { get; set; }

        [DataMember()]
        public string Filename { get; set; }

        [DataMember()]
        public BlobSliceData Blob { get; set; }
    }
}
