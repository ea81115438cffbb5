/* Stand-in for E57Writer.dll (used by src/Measurement/E57Writer.cs), built as libE57Writer.so.
 * A plain stand-in: no packaged library writes E57 files here, so this writes what it receives
 * into the named file as text, one record a line:
 *   E57 stand-in
 *   scan <index> name=<..> description=<..> guid=<..> vendor=<..> model=<..> serial=<..>
 *        firmware=<..> software=<..> time=<s> rotation=<w> <x> <y> <z> translation=<x> <y> <z>
 *        numAz=<n> numEl=<n>                                    (one line)
 *   line <lineIdx> <n>        followed by n lines "<x> <y> <z> <intensity>"
 *   endscan <index>
 *   image <index> projection=<p> name=<..> guid=<..> scan=<..> time=<s> size=<bytes>
 *         width=<w> height=<h> focal=<f>                        (one line)
 *   imagedata <projection> <index> <size>   followed by the size raw bytes and a newline
 *   end
 * Scan and image headers return their index (0, 1, ...); the handle is 0 when the file cannot be
 * created. Numbers use a decimal point in any locale. */
#define _GNU_SOURCE
#include <locale.h>
#include <stdio.h>
#include <stdint.h>
#include <stdlib.h>

typedef struct { double w, x, y, z; } Quaternion;
typedef struct { double x, y, z; } Translation;

typedef struct {
    const char *Name, *Description, *ScanGuid, *SensorVendor, *SensorModel, *SensorSerialNr,
               *FirmwareVersion, *SoftwareVersion;
    int64_t AcquisitionTime;
    Quaternion Rotation;
    Translation Translation;
    int32_t NumAz, NumEl;
} ScanMetaData;

typedef struct {
    const char *Name, *Description, *ImageGuid, *ScanGuid, *SensorVendor, *SensorModel,
               *SensorSerialNr;
    int64_t AcquisitionTime;
    Quaternion Rotation;
    Translation Translation;
    int64_t ImageSize;
    double FocalLength;
    int32_t Height, Width;
    double PixelHeight, PixelWidth, PrincipalPointX, PrincipalPointY;
} ImageMetaData;

typedef struct { FILE *f; int scans, images; } Writer;

#define S(s) ((s) ? (s) : "")

/* numbers are always written with a '.', whatever locale the host process set */
static Writer *get(uint64_t h)
{
    static locale_t c;
    if (!c) c = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0);
    uselocale(c);
    return (Writer *)(uintptr_t)h;
}

uint64_t E57Writer_New(const char *path)
{
    Writer *w = calloc(1, sizeof *w);
    if (!w || !(w->f = fopen(path, "wb"))) { free(w); return 0; }
    fputs("E57 stand-in\n", w->f);
    return (uint64_t)(uintptr_t)w;
}

int E57Writer_WriteScanHeader(uint64_t h, ScanMetaData m)
{
    Writer *w = get(h);
    fprintf(w->f, "scan %d name=%s description=%s guid=%s vendor=%s model=%s serial=%s firmware=%s "
            "software=%s time=%lld rotation=%.17g %.17g %.17g %.17g translation=%.17g %.17g %.17g "
            "numAz=%d numEl=%d\n", w->scans, S(m.Name), S(m.Description), S(m.ScanGuid),
            S(m.SensorVendor), S(m.SensorModel), S(m.SensorSerialNr), S(m.FirmwareVersion),
            S(m.SoftwareVersion), (long long)m.AcquisitionTime, m.Rotation.w, m.Rotation.x,
            m.Rotation.y, m.Rotation.z, m.Translation.x, m.Translation.y, m.Translation.z,
            m.NumAz, m.NumEl);
    return w->scans++;
}

int E57Writer_WriteScanLineData(uint64_t h, int line, int n, const float *x, const float *y,
                                const float *z, const float *intensity)
{
    Writer *w = get(h);
    int i;
    fprintf(w->f, "line %d %d\n", line, n);
    for (i = 0; i < n; i++)
        fprintf(w->f, "%.9g %.9g %.9g %.9g\n", x[i], y[i], z[i], intensity[i]);
    return !ferror(w->f);
}

int E57Writer_FinalizeScanLineData(uint64_t h, int index)
{
    Writer *w = get(h);
    fprintf(w->f, "endscan %d\n", index);
    return !ferror(w->f);
}

int E57Writer_WriteImageHeader(uint64_t h, int projection, ImageMetaData m)
{
    Writer *w = get(h);
    fprintf(w->f, "image %d projection=%d name=%s guid=%s scan=%s time=%lld size=%lld width=%d "
            "height=%d focal=%.17g\n", w->images, projection, S(m.Name), S(m.ImageGuid),
            S(m.ScanGuid), (long long)m.AcquisitionTime, (long long)m.ImageSize, m.Width,
            m.Height, m.FocalLength);
    return w->images++;
}

char E57Writer_WriteImageData(uint64_t h, int projection, int index, int64_t size,
                              const unsigned char *bytes)
{
    Writer *w = get(h);
    fprintf(w->f, "imagedata %d %d %lld\n", projection, index, (long long)size);
    fwrite(bytes, 1, (size_t)size, w->f);
    fputc('\n', w->f);
    return !ferror(w->f);
}

char E57Writer_Release(uint64_t h)
{
    Writer *w = get(h);
    int ok;
    fputs("end\n", w->f);
    ok = fclose(w->f) == 0;
    free(w);
    return (char)ok;
}
