/*
 * Holds a serializable record of a named bundle that belongs to a project, with an identifier, a
 * creation time, a modification counter and a thumbnail reference. The public constructor makes a
 * new record with a fresh id, the local current time, a counter of zero and an empty thumbnail id.
 * The internal constructor restores every value exactly as given. Equality and hashing compare by
 * value over id, project id, name, creation time and counter but leave out the thumbnail id, so
 * two records that differ only in thumbnail are equal.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    [DataContract] public class Bundle : IEquatable<Bundle>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Bundle(Guid projecId, string name)
        {
            // Each call yields a new id, so two records built from the same arguments still differ
            // under Equals.
            Id = Guid.NewGuid();
            ProjectId = projecId;
            Name = name;
            // Local clock time, not UTC; Equals later compares it tick for tick.
            Created = DateTime.Now;
            ModificationIndex = 0;
            ThumbnailId = Guid.Empty;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(Bundle other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Id.Equals(other.Id) && ProjectId.Equals(other.ProjectId) && Name == other.Name && Created.Equals(other.Created) && ModificationIndex == other.ModificationIndex;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type check means an instance of a derived type never equals a Bundle, even
            // with the same values.
            if (obj.GetType() != GetType()) return false;
            return Equals((Bundle)obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Id.GetHashCode();
                hashCode = (hashCode * 397) ^ ProjectId.GetHashCode();
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Created.GetHashCode();
                // Inside unchecked the cast wraps counters above int.MaxValue to negative values,
                // for example 4294967295 becomes -1.
                hashCode = (hashCode * 397) ^ (int)ModificationIndex;
                return hashCode;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(Bundle left, Bundle right)
        {
            // The static object.Equals returns true when both sides are null and false when only
            // one is, and otherwise calls the override above.
            return Equals(left, right);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(Bundle left, Bundle right)
        {
            return !Equals(left, right);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Bundle(Guid id, Guid projectId, string name, DateTime created, uint modificationIndex, Guid thumbnailId)
        {
            Id = id;
            ProjectId = projectId;
            Name = name;
            Created = created;
            ModificationIndex = modificationIndex;
            ThumbnailId = thumbnailId;
        }

        [DataMember] public Guid Id {[MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        [DataMember] public Guid ProjectId {[MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        [DataMember] public string Name {[MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        [DataMember] public DateTime Created {[MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        [DataMember] public uint ModificationIndex {[MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        [DataMember] public Guid ThumbnailId {[MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
