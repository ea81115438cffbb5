/* Stand-in for acfilters.dll, the OpenCL filter engine (used by src/Measurement/Acfilters.cs,
 * AcFilterIterator.cs and AcFiltersHelper.cs), built as libacfilters.so. A plain stand-in: one
 * CPU device, API level 12; its only error is a device index it does not have. AcFilters_Run pulls each line through the registered
 * hasNext/readNext callbacks into buffers of LineSize points and hands it unchanged to writeNext;
 * no filter runs, so SetDefaultParameters switches them all off. Structs are Pack=1 as declared
 * in Acfilters.cs; strings stay owned by this library. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#pragma pack(push, 1)
typedef struct { uint32_t Major, Minor, Build, Revision, ApiLevel; } Version;

typedef struct {
    int Type;
    uint32_t LineSize, LineCount;
    uint8_t RunAmbiguityFilter, RunMixedPixelDetection;
    float MixedPixelDetection_ThresholdF, MixedPixelDetection_ThresholdDistanceDiff;
    uint8_t MixedPixelDetection_UseWfdFlags, MixedPixelDetection_OverwriteSaturatedPoints;
    float MixedPixelDetection_Outlier_Sigma;
    int MixedPixelDetection_Dilate_MinimumNeighbourhoodPixels;
    uint8_t RunSmoothingFilter, SmoothingFilter_FilterSaturatedPoints,
            SmoothingFilter_FilterArtefactPoints, RunBumpFilter;
    int MaximumRange;
} Parameters;

typedef struct {
    uint16_t Snr;
    uint8_t Saturated, Outlier, MixedPixel, MixedPixelProb, HardwareEvil, Evil, Wfd, Ambiguity;
} PointMetaInfo;

typedef struct {
    uint32_t NumberOfPoints;
    float *Azimuth, *Elevation, *Range, *Intensity;
    PointMetaInfo *Meta;
} ScanLine;
#pragma pack(pop)

typedef uint8_t (*HasNext)(uint64_t ctx, uint32_t id);
typedef void (*LineCallback)(uint64_t ctx, uint32_t id, ScanLine line);

typedef struct {
    uint64_t inCtx, outCtx;
    HasNext hasNext;
    LineCallback readNext, writeNext;
    Parameters p;
    volatile int cancel;
    uint32_t lines;
    const char *error;
    char stats[64];
} Filters;

#define F(h) ((Filters *)(uintptr_t)(h))

uint64_t AcFilters_New(void) { return (uint64_t)(uintptr_t)calloc(1, sizeof(Filters)); }
Version AcFilters_GetVersion(void) { Version v = { 1, 0, 0, 0, 12 }; return v; }
uint8_t AcFilters_Release(uint64_t h) { free(F(h)); return 1; }
uint8_t AcFilters_ErrorOccured(uint64_t h) { return F(h)->error != 0; }
int AcFilters_ErrorCode(uint64_t h) { return F(h)->error ? 1 /* Initialization */ : 0; }
const char *AcFilters_ErrorMessage(uint64_t h) { return F(h)->error ? F(h)->error : ""; }

uint32_t AcFilters_DeviceCount(uint64_t h) { return 1; }
const char *AcFilters_DeviceName(uint64_t h, uint32_t d) { return "CPU stand-in"; }
const char *AcFilters_DevicePlatformName(uint64_t h, uint32_t d) { return "acfilters stand-in"; }
const char *AcFilters_DevicePlatformVendor(uint64_t h, uint32_t d) { return "none"; }
const char *AcFilters_DevicePlatformVersion(uint64_t h, uint32_t d) { return "none"; }
const char *AcFilters_DeviceDriverVersion(uint64_t h, uint32_t d) { return "none"; }
const char *AcFilters_DeviceOpenClVersion(uint64_t h, uint32_t d) { return "none"; }
int AcFilters_AcceleratorDeviceType(uint64_t h, uint32_t d) { return 1; /* CPU */ }
void AcFilters_RegisterKernelDirectory(uint64_t h, const char *path) {}
void AcFilters_SetLogger(uint64_t h, long ctx, void (*log)(uint64_t, int, const char *)) {}

void AcFilters_RegisterInputCallbacks(uint64_t h, uint64_t ctx, HasNext hasNext, LineCallback readNext)
{
    /* a new set-up, as for the next device to try, starts without the last error */
    F(h)->error = 0;
    F(h)->inCtx = ctx; F(h)->hasNext = hasNext; F(h)->readNext = readNext;
}

void AcFilters_RegisterOutputCallbacks(uint64_t h, uint64_t ctx, LineCallback writeNext)
{
    F(h)->outCtx = ctx; F(h)->writeNext = writeNext;
}

void AcFilters_SetDefaultParameters(Parameters *p)
{
    p->RunAmbiguityFilter = p->RunMixedPixelDetection = p->RunSmoothingFilter = p->RunBumpFilter = 0;
    p->MixedPixelDetection_ThresholdF = p->MixedPixelDetection_ThresholdDistanceDiff = 0;
    p->MixedPixelDetection_UseWfdFlags = p->MixedPixelDetection_OverwriteSaturatedPoints = 0;
    p->MixedPixelDetection_Outlier_Sigma = 0;
    p->MixedPixelDetection_Dilate_MinimumNeighbourhoodPixels = 0;
    p->SmoothingFilter_FilterSaturatedPoints = p->SmoothingFilter_FilterArtefactPoints = 0;
}

void AcFilters_InitializeUsingDevice(uint64_t h, uint32_t device, Parameters p)
{
    F(h)->error = device < AcFilters_DeviceCount(h) ? 0 : "Invalid device index";
    if (!F(h)->error) F(h)->p = p;
}

void AcFilters_Run(uint64_t h)
{
    Filters *f = F(h);
    uint32_t n = f->p.LineSize, id;
    ScanLine line;
    line.NumberOfPoints = n;
    line.Azimuth = calloc(n + 1, sizeof(float));
    line.Elevation = calloc(n + 1, sizeof(float));
    line.Range = calloc(n + 1, sizeof(float));
    line.Intensity = calloc(n + 1, sizeof(float));
    line.Meta = calloc(n + 1, sizeof(PointMetaInfo));
    for (id = 0; !f->cancel && f->hasNext && f->hasNext(f->inCtx, id); id++) {
        f->readNext(f->inCtx, id, line);
        if (f->writeNext) f->writeNext(f->outCtx, id, line);
        f->lines++;
    }
    free(line.Azimuth); free(line.Elevation); free(line.Range); free(line.Intensity); free(line.Meta);
}

void AcFilters_Cancel(uint64_t h) { F(h)->cancel = 1; }

const char *AcFilters_Statistics(uint64_t h)
{
    snprintf(F(h)->stats, sizeof F(h)->stats, "lines passed through unchanged: %u", F(h)->lines);
    return F(h)->stats;
}
