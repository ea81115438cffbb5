namespace Alrinor.Scanning.Data
{
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    /// <summary>
    /// Class to wrap binary data.
    /// </summary>
    [DataContract]
    public class BlobData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BlobData"/> class.
        /// </summary>
        /// <param name="data">The binary data.</param>
        /// <param name="length">The number of bytes to write.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BlobData(byte[] data, int length)
        {
            // Length is stored apart from Data and is not checked against Data.Length, so a caller
            // can pass a larger buffer and mark only its first bytes as the blob.
            this.Length = length;
            // The array reference is kept as given, so later changes to the caller's array show up
            // here until serialization.
            this.Data = data;
        }

        /// <summary>
        /// Gets the length of the blob to write.
        /// </summary>
        [DataMember]
        public int Length
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// Gets the binary data.
        /// </summary>
        [DataMember]
        public byte[] Data
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
    }
}
