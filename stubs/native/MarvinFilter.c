/* Stand-in for MarvinFilter.dll (used by src/Measurement/MarvinFilter.cs), built as
 * libMarvinFilter.so. A plain stand-in for the proprietary filter algorithms: it exports every
 * entry point MarvinFilter.cs declares. SphericalToCartesianHDS computes X/Y/Z from azimuth,
 * elevation and range as the C# code defines them (azimuth from +Y toward +X, elevation above
 * the XY plane); MarvinFilterGetVersion names the stand-in; every other filter returns leaving
 * the line's data as it came. "line" is a FilterLineInterop*, "window" a FilterLinesInterop*
 * (FilterInterop.cs); the C# bool parameters arrive as 4-byte ints. */
#include <math.h>

typedef struct {
    float *Azimuth, *Elevation, *Range, *Intensity, *Noise, *RangeTmp;
    short *Nbmp;
    float *X, *Y, *Z, *Variance, *Nx, *Ny, *Nz, *Angle;
    unsigned *Status;
    unsigned NumberOfElevations;
} FilterLineInterop;

void SphericalToCartesianHDS(FilterLineInterop *line)
{
    unsigned i;
    for (i = 0; i < line->NumberOfElevations; i++) {
        double az = line->Azimuth[i], el = line->Elevation[i], r = line->Range[i];
        line->X[i] = (float)(r * cos(el) * sin(az));
        line->Y[i] = (float)(r * cos(el) * cos(az));
        line->Z[i] = (float)(r * sin(el));
    }
}

const char *MarvinFilterGetVersion(int *releaseMajor, int *releaseMinor)
{
    *releaseMajor = 0;
    *releaseMinor = 0;
    return "MarvinFilter stand-in 0.0";
}

void MapNoise(void *line, int family) {}
void EstimateNumberMixedPixel(void *line, double angularResolution, int family) {}
void AmbiguityFilter(void *window, int family, int maxRange) {}
void ClearSky(void *window, int numMaxPixelCloud, double numSigmaSkyClear) {}
void OutlierDetection(void *window, double threshold, int family) {}
void BilateralFilter(void *window, double angularResolution, int family) {}
void Dilate(void *window, int radius, int directionType) {}
void Variance(void *window, int radius) {}
void CalculateNormalsMesh(void *window) {}
void CalculateAngles(void *window) {}
void MixedPixelAlgoQ2(void *window, double threshLambda, double paramN, int filterWfd,
                      int filterSaturated) {}
void SmoothingAdaptive(void *window, void *marker, int xAll, int xAllInd, int compensate,
                       int sfomFreeTolerance, float angleThreshold, unsigned char minAperture,
                       double angleSpacing, int family) {}
void P20Smoothing(void *window, void *marker, int xAll, int xAllInd, int sfomFreeTolerance,
                  int compensate, int angleThreshold, unsigned char minAperture, int family) {}
void P25Smoothing(void *window, void *marker, int xAll, int xAllInd, int sfomFreeTolerance,
                  int compensate, int angleThreshold, unsigned char minAperture, int family) {}
void CalculateFirstDerivatives(void *window) {}
void CalculateFA(void *window) {}
void FASmoothing(void *window) {}
void BumpFilter(void *window, int family) {}
void GaussianFilter(void *window, double angularResolution, int family) {}
void GaussianFilterSpotSize(void *window, double angularResolution, double param,
                            double sigmaFactor, int family) {}
void DoubleScanMerger(void *line1, void *line2, int family, int profileCheck,
                      float profileThreshold, float azimuthThreshold) {}
