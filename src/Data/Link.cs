using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data {
    /// <summary>
    /// Describes a link between two setups.
    /// </summary>
    [DataContract]
    public class Link : IEquatable<Link>
    {
        private Guid m_FromSetupId;
        private Guid m_ToSetupId;
        private DateTime m_Created;
        private uint m_ModificationIndex;
        private Guid m_BundleId;
        private LinkType m_type;

        /// <summary>
        /// Initializes a new instance of the <see cref="Link"/> class for requests.
        /// </summary>
        /// <param name="fromSetupId">The origin setup identifier.</param>
        /// <param name="toSetupId">The destination setup identifier.</param>
        /// <param name="type">The link type.</param>
        public Link(Guid fromSetupId, Guid toSetupId, LinkType type)
        {
            FromSetupId = fromSetupId;
            ToSetupId = toSetupId;
            // A request link is stamped with local time, a modification index of zero and an empty
            // bundle; the internal constructor carries the values back as given.
            Created = DateTime.Now;
            ModificationIndex = 0;
            BundleId = Guid.Empty;
            Type = type;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Link"/> class for responses.
        /// </summary>
        /// <param name="fromSetupId">The origin setup identifier.</param>
        /// <param name="setupId">The destination setup identifier.</param>
        /// <param name="created">The creation time.</param>
        /// <param name="modificationIndex">The modification index.</param>
        /// <param name="bundleId">The bundle identifier.</param>
        /// <param name="type">The link type.</param>
        internal Link(Guid fromSetupId, Guid setupId, DateTime created, uint modificationIndex, Guid bundleId,
                      LinkType type)
        {
            FromSetupId = fromSetupId;
            ToSetupId = setupId;
            Created = created;
            ModificationIndex = modificationIndex;
            BundleId = bundleId;
            Type = type;
        }

        /// <summary>
        /// Gets the origin for the link.
        /// </summary>
        [DataMember]
        public Guid FromSetupId
        {
            get { return m_FromSetupId; }
            private set { m_FromSetupId = value; }
        }

        /// <summary>
        /// Gets the destination for the link.
        /// </summary>
        [DataMember]
        public Guid ToSetupId
        {
            get { return m_ToSetupId; }
            private set { m_ToSetupId = value; }
        }

        /// <summary>
        /// Gets the time of creation.
        /// </summary>
        [DataMember]
        public DateTime Created
        {
            get { return m_Created; }
            private set { m_Created = value; }
        }

        /// <summary>
        /// Gets the modification index.
        /// </summary>
        [DataMember]
        public uint ModificationIndex
        {
            get { return m_ModificationIndex; }
            set { m_ModificationIndex = value; }
        }

        /// <summary>
        /// Gets the identifier of the shared job bundle.
        /// </summary>
        [DataMember]
        public Guid BundleId
        {
            get { return m_BundleId; }
            // ModificationIndex, BundleId and Type have public setters and take part in the hash,
            // so changing them while the link sits in a hash set or dictionary key leaves it under
            // the wrong bucket.
            set { m_BundleId = value; }
        }

        /// <summary>
        /// Gets the link type
        /// </summary>
        [DataMember]
        public LinkType Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        public bool Equals(Link other)
        {
            // A null argument is never equal, and the same instance always is, without comparing
            // fields.
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Created is compared to the tick, so a link whose time is rounded in transit no
            // longer equals the one it came from.
            return FromSetupId.Equals(other.FromSetupId) && ToSetupId.Equals(other.ToSetupId) &&
                   Created.Equals(other.Created) && ModificationIndex == other.ModificationIndex &&
                   BundleId.Equals(other.BundleId) && Type == other.Type;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The exact type check means an instance of a derived class is never equal to a plain
            // Link, even with matching values.
            if (obj.GetType() != GetType())
                return false;
            return Equals((Link) obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104:DoNotDeclareReadOnlyMutableReferenceTypes")]
        public override int GetHashCode()
        {
            // The multiplications overflow by design and unchecked lets them wrap, so hashing
            // never throws even in a checked build.
            unchecked
            {
                var hashCode = FromSetupId.GetHashCode();
                // Every field compared in Equals feeds the hash in the same set, so equal links
                // always hash alike; a field added to one must be added to the other.
                hashCode = (hashCode*397) ^ ToSetupId.GetHashCode();
                hashCode = (hashCode*397) ^ Created.GetHashCode();
                // Casting uint to int keeps the bits, so indexes above int.MaxValue become
                // negative, which is fine for mixing.
                hashCode = (hashCode*397) ^ (int) ModificationIndex;
                hashCode = (hashCode*397) ^ BundleId.GetHashCode();
                hashCode = (hashCode*397) ^ (int) Type;
                return hashCode;
            }
        }

        /// <summary>
        /// Tests whether the leftHandSide link is equal to rightHandSide link.
        /// </summary>
        public static bool operator ==(Link left, Link right)
        {
            // The static object.Equals returns true when both sides are null and false when only
            // one is, then calls the virtual Equals, so neither operator throws on null.
            return Equals(left, right);
        }

        /// <summary>
        /// Tests whether the leftHandSide link is not equal to rightHandSide link.
        /// </summary>
        public static bool operator !=(Link left, Link right)
        {
            return !Equals(left, right);
        }
    }
}
