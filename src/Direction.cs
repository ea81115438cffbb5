using System.Runtime.Serialization;

namespace Alrinor.Scanning
{
    /// <summary>
    /// A direction in the project frame, in radians: Az from +Y toward +X, El above the XY plane.
    /// Values are stored as given, never wrapped. <see cref="SensorDirection"/> is its sensor-frame twin.
    /// </summary>
    [DataContract]
    public class Direction
    {
        public Direction(double az, double el)
        {
            Az = az;
            El = el;
        }

        [DataMember]
        public double Az { get; private set; }

        [DataMember]
        public double El { get; private set; }

        public override string ToString() { return string.Format("Az:{0} El:{1}", Angle.FromRadian(Az), Angle.FromRadian(El)); }
    }
}
