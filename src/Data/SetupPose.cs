/*
 * Ties a pose matrix to a setup identifier, together with a creation time and a modification
 * counter. SetupId and Created cannot change after construction, while Pose and ModificationIndex
 * stay publicly settable.
 */
using System;
using System.Runtime.CompilerServices;

using Matrix = Alrinor.Scanning.Mathematics.Matrix;

namespace Alrinor.Scanning.Data
{
    public class SetupPose
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SetupPose(Guid setupId, Matrix pose)
        {
            // A new pose takes the local clock time from DateTime.Now, not UTC, and starts at
            // modification index 0.
            this.SetupId = setupId;
            this.Pose = pose;
            this.Created = DateTime.Now;
            this.ModificationIndex = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SetupPose(Guid setupId, DateTime created, uint modificationIndex, Matrix pose)
        {
            // Restores a pose from a stored creation time and index without reading the clock.
            this.SetupId = setupId;
            this.Created = created;
            this.ModificationIndex = modificationIndex;
            this.Pose = pose;
        }

        public Guid SetupId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public DateTime Created { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public uint ModificationIndex { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        public Matrix Pose { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
