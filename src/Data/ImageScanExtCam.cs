/*
 * Describes one scan activity as a serializable data contract: a window, optional image
 * directions, an integration time, a field-of-view type and a flag. Every value is fixed at
 * construction except the flag. The public constructors create a fresh Guid and forward to
 * id-taking constructors. One of those takes an explicit window and field-of-view type, and the
 * other derives both from a set of directions. Visitors reach the activity through Accept, which
 * calls back the visitor's Visit overload for this type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    [DataContract]
    public class ImageScanExtCam : Activity
    {
        private HxWindow _Window;
        /// <summary>
        /// Null when built from a window. Otherwise it holds the caller's sequence reference, so a
        /// lazy sequence is enumerated again on each use.
        /// </summary>
        private IEnumerable<Direction> _ImagePositions;
        private TimeSpan _IntegrationTime;
        private FieldOfViewType _FieldOfViewType;
        private bool _UsePcWizParams;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImageScanExtCam(HxWindow window,
            FieldOfViewType fieldOfViewType,
            TimeSpan integrationTime,
            bool usePcWizParams = false) : this(Guid.NewGuid(), window, fieldOfViewType, integrationTime, usePcWizParams)
        {
        }

        /// <param name="imagePositions">Sorted in ascending order</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ImageScanExtCam(IEnumerable<Direction> imagePositions,
            TimeSpan integrationTime,
            bool usePcWizParams = false) : this(Guid.NewGuid(), imagePositions, integrationTime, usePcWizParams)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Accept(Measurement.IActivityVisitor visitor)
        {
            // The static type of this picks the visitor's overload for this activity type.
            visitor.Visit(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ImageScanExtCam(Guid id, HxWindow window,
            FieldOfViewType fieldOfViewType,
            TimeSpan integrationTime,
            bool usePcWizParams = false) : base(id)
        {
            Window = window;
            FieldOfViewType = fieldOfViewType;
            IntegrationTime = integrationTime;
            UsePcWizParams = usePcWizParams;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ImageScanExtCam(Guid id, IEnumerable<Direction> imagePositions,
            TimeSpan integrationTime,
            bool usePcWizParams = false) : base(id)
        {
            IntegrationTime = integrationTime;
            ImagePositions = imagePositions;
            // Direction input always yields Custom, since the window is derived here rather than
            // chosen.
            this.FieldOfViewType = Alrinor.Scanning.Data.FieldOfViewType.Custom;

            // Only the elevation extremes are used, so the order of the directions doesn't affect
            // the window. An empty sequence makes Max throw InvalidOperationException.
            double maxElevation = imagePositions.Max(direction => direction.El);
            double minElevation = imagePositions.Min(direction => direction.El);

            // Azimuth spans the full circle from 0 to 2π. For example, elevations 0.2, 0.5 and 1.1
            // give FromLTRB(0, 1.1, 2π, 0.2).
            Window = HxWindow.FromLTRB(0, maxElevation, 2 * Math.PI, minElevation);
            UsePcWizParams = usePcWizParams;
        }

        /// <summary>
        /// Private setters still let the data contract serializer restore values. That serializer
        /// runs no constructor, so the derived window is stored rather than recomputed.
        /// </summary>
        [DataMember]
        public HxWindow Window
        {
            get { return _Window; }
            private set { _Window = value; }
        }

        [DataMember]
        public IEnumerable<Direction>  ImagePositions
        {
            get { return _ImagePositions; }
            private set { _ImagePositions = value; }
        }
        

        [DataMember]
        public TimeSpan IntegrationTime
        {
            get { return _IntegrationTime; }
            private set { _IntegrationTime = value; }
        }

        [DataMember]
        public FieldOfViewType FieldOfViewType
        {
            get { return _FieldOfViewType; }
            private set { _FieldOfViewType = value; }
        }

        [DataMember]
        public bool UsePcWizParams
        {
            get { return _UsePcWizParams; }
            set { _UsePcWizParams = value; }
        }
    }
}
