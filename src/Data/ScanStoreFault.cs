using System;
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    /// <summary>
    /// Error transmitted when an operation on the ScanStore failed.
    /// </summary>
    [DataContract]
    public class ScanStoreFault
    {
        /// <summary>
        /// NotFound is the only kind of fault defined.
        /// </summary>
        public enum FaultType
        {
            NotFound
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScanStoreFault"/> class.
        /// </summary>
        /// <param name="type">The type of problem that occured.</param>
        /// <param name="message">A human readable content explaining the problem.</param>
        public ScanStoreFault(FaultType type, string message)
        {
            // The setters are private. The values are set here or restored by the data contract
            // serializer through the DataMember properties.
            Type = type;
            Message = message;
        }

        /// <summary>
        /// Gets the type of problem that occured.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [DataMember]
        public FaultType Type { get; private set; }

        /// <summary>
        /// Gets a human readable content explaining the problem.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        [DataMember]
        public string Message { get; private set; }
    }
}
