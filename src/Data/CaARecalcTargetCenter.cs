/*
 * Serializable data contract carrying a station id, target name, sensor-vector center point and
 * face; only DataMember-marked properties are serialized.
 */
using System.Runtime.Serialization;

namespace Alrinor.Scanning.Data
{
    [DataContract]
    public class CaARecalcTargetCenter
    {
        [DataMember]
        public int StationId { get; set; }

        [DataMember]
        public string TargetName { get; set; }

        [DataMember]
        public SensorVector CenterPoint { get; set; }

        [DataMember]
        public Face Face { get; set; }

    }
}
