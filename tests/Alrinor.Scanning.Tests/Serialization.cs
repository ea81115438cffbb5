/*
 * Test helper that serializes a value to memory with DataContractSerializer and deserializes it as
 * the same declared type T.
 */
using System.IO;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Tests
{
    internal static class Serialization
    {
        /// <summary>Writes the value with the DataContractSerializer and reads it back.</summary>
        public static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                // Rewind, or ReadObject would start at the end of the written data.
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
