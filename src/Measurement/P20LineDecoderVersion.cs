using System;
using System.Collections.Generic;
using System.Linq;

namespace Alrinor.Scanning.Measurement
{
    /// <summary>
    /// Custom attribute class for annotation the decoder class with
    /// the supported version number.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class)]
    internal class P20LineDecoderVersion : Attribute
    {
        /// <summary>
        /// Constructor for the custom attribute.
        /// </summary>
        /// <param name="version">Version number supported by the decoder class.</param>
        public P20LineDecoderVersion(uint version)
        {
            this.version = version;
        }

        /// <summary>
        /// Version number of the data format.
        /// </summary>
        public uint Version
        {
            get
            {
                return this.version;
            }
        }

        /// <summary>
        /// Ordered list of all available decoder classes, keyed by version number.
        /// </summary>
        public static Dictionary<uint, Type> DecoderTypesByVersionNumber
        {
            // Returns the shared instance, so a change made by one caller affects every later
            // lookup.
            get { return P20LineDecoderVersion.types; }
        }

        /// <summary>
        /// Initialize the set of decoder classes supporting the different
        /// versions of the data format.
        /// </summary>
        static Dictionary<uint, Type> BuildTypeDictionary()
        {
            Type[] types = System.Reflection.Assembly.GetExecutingAssembly().GetTypes();
            List<Type> decoders = new List<Type>();

            foreach (Type type in types)
            {
                if (type.IsAnsiClass)
                {
                    Type[] interfaces = (type.GetInterfaces());
                    // Only types in the executing assembly that implement IP20LineDecoder are
                    // considered.
                    if (null != interfaces.FirstOrDefault(x => x == typeof(IP20LineDecoder)))
                    {
                        decoders.Add(type);
                    }
                }
            }

            var decoderTypes = new Dictionary<uint, Type>();
            foreach (Type type in decoders)
            {
                P20LineDecoderVersion[] versionNumbers = (P20LineDecoderVersion[])type.GetCustomAttributes(typeof(P20LineDecoderVersion), true);
                // Decoders without the version attribute are left out of the registry.
                if (1 == versionNumbers.Length)
                {
                    decoderTypes.Add(versionNumbers[0].Version, type);
                }
            }

            return decoderTypes;
        }

        private uint version;
        /// <summary>
        /// Built once, when the type is first used. A duplicate version makes Dictionary.Add throw,
        /// and every later access then fails with TypeInitializationException.
        /// </summary>
        static Dictionary<uint, Type> types = BuildTypeDictionary();
    }
}
