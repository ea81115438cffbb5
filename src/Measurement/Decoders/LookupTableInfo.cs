/*
 * Groups the values that describe a lookup table: scan and cubemap resolution, temperature class
 * and azimuth step.
 */
namespace Alrinor.Scanning.Measurement.Decoders
{
    public struct LookupTableInfo
    {
        public double ScanResolution;

        public int CubemapResolution;
        
        public LookupTableTemperature Temperature;
        
        public int AzimuthStep;
    }
}
