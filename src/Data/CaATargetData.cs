/*
 * Holds the two face tilts and the temperature that CreateCaATargetScanResult copies onto a
 * result. The values can be set only through the constructor.
 */
using Alrinor.Scanning;

namespace Alrinor.Scanning.Data
{
    public class CaATargetData
    {
        public CaATargetData(Tilt tiltFace1, Tilt tiltFace2, double temperature)
        {
            this.TiltFace1 = tiltFace1;
            this.TiltFace2 = tiltFace2;
            this.Temperature = temperature;
        }

        public Tilt TiltFace1 { get; private set; }
        public Tilt TiltFace2 { get; private set; }
        public double Temperature { get; private set; }
    }
}
