/*
 * Holds picture bytes in a serializable data contract; they go in only through the constructor,
 * which stores the array reference as given, and come out only through serialization.
 */
namespace Alrinor.Scanning.Control
{
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [DataContract]
    public class ExtCamImage
    {
        private byte[] _jpgPicture;

        /// <summary>
        /// Private but marked DataMember, so DataContractSerializer still reads and writes it.
        /// </summary>
        [DataMember]
        private byte[] JpgPicture
        {
        	[MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._jpgPicture;
            }
        	[MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._jpgPicture = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExtCamImage(byte[] jpgPicture)
        {
            this.JpgPicture = jpgPicture;
        }
    }
}
