/*
 * Holds a named pair of control points for an intensity curve, the points that UserIntensityMap
 * takes from a theme. It stores them as JSON in a file and reads them back through one shared
 * serializer.
 */
namespace Alrinor.Scanning.Data
{
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;

    [DataContract]
    public class NamedIntensityMap
    {
        private static readonly DataContractJsonSerializer Serializer = new DataContractJsonSerializer(typeof(NamedIntensityMap));

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NamedIntensityMap(string name, float x1, float y1, float x2, float y2, bool isSystemDefined = false)
        {
            this.Name = name;
            this.X1 = x1;
            this.Y1 = y1;
            this.X2 = x2;
            this.Y2 = y2;
            this.IsSystemDefined = isSystemDefined;
        }

        [DataMember]
        public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public float X1 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public float Y1 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public float X2 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [DataMember]
        public float Y2 { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// This is not a data member, so it is neither written to nor read from the file. A map
        /// loaded by ReadFromFile always has it false, because the serializer does not run the
        /// constructor.
        /// </summary>
        public bool IsSystemDefined { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NamedIntensityMap ReadFromFile(string fileName)
        {
            // A relative name is resolved against the current directory, and the whole file is
            // read into memory before parsing.
            var bytes = File.ReadAllBytes(Path.GetFullPath(fileName));
            var stream = new MemoryStream(bytes);
            return (NamedIntensityMap)Serializer.ReadObject(stream);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteToFile(string fileName)
        {
            using (var stream = new MemoryStream())
            {
                // Serializing into memory first means a serializer failure throws before the file
                // is touched; WriteAllBytes then replaces any existing file.
                Serializer.WriteObject(stream, this);

                File.WriteAllBytes(Path.GetFullPath(fileName), stream.ToArray());
            }
        }
    }
}
