/*
 * An activity that carries target-to-image correspondences and an initial camera orientation,
 * marked for data-contract serialization. The constructor gets a fresh Guid from the base class,
 * rejects null inputs and stores both values, and Accept hands the instance to a visitor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

using Alrinor.Scanning.Measurement;

namespace Alrinor.Scanning.Data
{
    [DataContract]
    public class ExtCamFieldOrientReCalculation : Activity
    {
         /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="matches">Target — image correspondences for VCamera orientation</param>
        /// <param name="orientation">Initial camera orientation</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExtCamFieldOrientReCalculation(IEnumerable<ExtCameraOrientFitMatch> matches, VCamera orientation)
            : base(Guid.NewGuid())
        {
            // Both inputs are checked before either is stored, so construction never leaves
            // Matches or Orientation null.
            if (matches == null)
                throw new ArgumentNullException("matches");


            if (orientation == null)
                throw new ArgumentNullException("orientation");

            // The caller's enumerable is stored as the same reference, so a lazy sequence is not
            // materialized here.
            Matches = matches;
            Orientation = orientation;
        }

         /// <summary>
        /// Initial orientation
        /// </summary>
        [DataMember]
        public VCamera Orientation { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]set; }

        /// <summary>
        /// Unlike Orientation, the setter is private, so after construction only deserialization
        /// replaces Matches.
        /// </summary>
        [DataMember]
        public IEnumerable<ExtCameraOrientFitMatch> Matches
        { [MethodImpl(MethodImplOptions.NoInlining)]get; [MethodImpl(MethodImplOptions.NoInlining)]private set; }
 
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Accept(IActivityVisitor visitor)
        {
            // Passing this selects the visitor's Visit overload for this exact type.
            visitor.Visit(this);
        }
    }
}
