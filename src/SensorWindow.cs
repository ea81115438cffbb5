using System.Runtime.Serialization;

namespace Alrinor.Scanning
{
    /// <summary>
    /// An Az/El window in the sensor frame, in radians: the sensor-frame twin of <see cref="HxWindow"/>.
    /// </summary>
    [DataContract]
    public class SensorWindow
    {
        public SensorWindow(double centerAz, double centerEl, double deltaAz, double deltaEl)
            : this(new SensorDirection(centerAz, centerEl), deltaAz, deltaEl)
        {
        }

        public SensorWindow(SensorDirection center, double deltaAz, double deltaEl)
        {
            Center = center;
            DeltaAz = deltaAz;
            DeltaEl = deltaEl;
        }

        [DataMember]
        public SensorDirection Center { get; private set; }

        /// <summary>The Az-width of the window [radian].</summary>
        [DataMember]
        public double DeltaAz { get; private set; }

        /// <summary>The El-width of the window [radian].</summary>
        [DataMember]
        public double DeltaEl { get; private set; }
    }
}
