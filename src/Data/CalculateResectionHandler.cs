/*
 * Delegate type for resection from measured sensor vectors and backsight coordinates.
 */
namespace Alrinor.Scanning.Data
{
    public delegate CalcResectionResult CalculateResectionHandler(SensorVector[] measuredCoordinates, Coordinate[] backsightCoordinates, bool use6ParameterMethod, bool upsideDown);
}
