namespace Alrinor.Scanning.Measurement
{
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// The status bits of a measured point.
    /// </summary>
    [DebuggerDisplay("Sat={Saturated} MixPx={MixedPixel} AtfSnr={ArtifactSnr} Nse={Noise} Evl={Evil} Wfd={Wfd}")]
    internal struct MixedPixelPointStatus
    {
        /// <summary>
        /// The snr domain.
        /// </summary>
        private static readonly BitVector32.Section SnrDomainSection = BitVector32.CreateSection(31);

        /// <summary>
        /// The saturated.
        /// </summary>
        private static readonly BitVector32.Section SaturatedSection = BitVector32.CreateSection(1, SnrDomainSection);

        /// <summary>
        /// The outlier.
        /// </summary>
        private static readonly BitVector32.Section OutlierSection = BitVector32.CreateSection(1, SaturatedSection);

        /// <summary>
        /// The mixed pixel.
        /// </summary>
        private static readonly BitVector32.Section MixedPixelSection = BitVector32.CreateSection(1, OutlierSection);

        /// <summary>
        /// The evil.
        /// </summary>
        private static readonly BitVector32.Section EvilSection = BitVector32.CreateSection(1, MixedPixelSection);

        /// <summary>
        /// The wave form deviation.
        /// </summary>
        private static readonly BitVector32.Section WfdSection = BitVector32.CreateSection(1, EvilSection);

        /// <summary>
        /// The ambiguity.
        /// </summary>
        private static readonly BitVector32.Section AmbiguitySection = BitVector32.CreateSection(1, WfdSection);

        /// <summary>
        /// The bit vector.
        /// </summary>
        private BitVector32 bitVector;

        /// <summary>
        /// Gets or sets a value indicating whether saturated.
        /// </summary>
        public bool Saturated
        {
            // This is a struct, so setting a flag on a copy, such as one returned from a property
            // or a collection, does not change the original. A default instance has every flag
            // false and SnrDomain 0.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The sections are laid out in declaration order: SnrDomain occupies bits 0–4,
                // Saturated bit 5, Outlier bit 6, MixedPixel bit 7, Evil bit 8, Wfd bit 9 and
                // Ambiguity bit 10. Reordering the static fields, or changing the width of a
                // section, moves every later bit and changes the packed value.
                return 0 != this.bitVector[SaturatedSection];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.bitVector[SaturatedSection] = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether mixed pixel.
        /// </summary>
        public bool MixedPixel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return 0 != this.bitVector[MixedPixelSection];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.bitVector[MixedPixelSection] = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Gets or sets the snr domain.
        /// </summary>
        public uint SnrDomain
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The section takes 5 bits because its maximum is 31, so values run from 0 to 31.
                return (uint)this.bitVector[SnrDomainSection];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // BitVector32 masks the value to the section width, so values above 31 are
                // silently truncated rather than rejected; for example, 33 is stored as 1.
                this.bitVector[SnrDomainSection] = unchecked((int)value);
            }
        }

        /// <summary>
        /// Gets or sets the outlier.
        /// </summary>
        public uint Outlier
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Outlier is a single-bit section exposed as uint, so it reads back only 0 or 1.
                return (uint)this.bitVector[OutlierSection];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Only the lowest bit of the value is kept, so 2 is stored as 0 and 3 as 1.
                this.bitVector[OutlierSection] = unchecked((int)value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether evil.
        /// </summary>
        public bool Evil
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return 0 != this.bitVector[EvilSection];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.bitVector[EvilSection] = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether wfd.
        /// </summary>
        public bool Wfd
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return 0 != this.bitVector[WfdSection];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.bitVector[WfdSection] = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether ambiguity.
        /// </summary>
        public bool Ambiguity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return 0 != this.bitVector[AmbiguitySection];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.bitVector[AmbiguitySection] = value ? 1 : 0;
            }
        }
    }
}
