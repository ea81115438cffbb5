/*
 * Packs image bytes together with an exterior and an interior orientation into one serializable
 * data contract. The constructor sets all three without checks, so nulls pass through. The setters
 * are private, so only the constructor and DataContractSerializer, which can use private setters
 * of DataMember properties, write these values.
 */
namespace Alrinor.Scanning.Control
{
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using Alrinor.Scanning.Data;

    [DataContract]
    public class PinholeImage
    {
        private byte[] _image;
        private ExteriorOrientation _extOrientation;
        private InteriorOrientation _intOrientation;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PinholeImage(byte[] image, ExteriorOrientation extOrientation, InteriorOrientation intOrientation)
        {
            // The array reference is stored as given, so later changes the caller makes to that
            // array show through Image.
            this.Image = image;
            this.ExtOrientation = extOrientation;
            this.IntOrientation = intOrientation;
        }

        [DataMember]
        public byte[] Image
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._image;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this._image = value;
            }
        }

        [DataMember]
        public ExteriorOrientation ExtOrientation
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._extOrientation;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this._extOrientation = value;
            }
        }

        [DataMember]
        public InteriorOrientation IntOrientation
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._intOrientation;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this._intOrientation = value;
            }
        }
    }
}
