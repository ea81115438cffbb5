/* Stand-in for JpegXRc.dll (used by src/Algorithm/JpegXRCodec.cs), built as libJpegXRc.so.
 * Our own small shim: the JPEG XR work is handed on to Debian's jxrlib (build: libjxr-dev,
 * run: libjxr0). Only the entry points the C# code calls are exported.
 * Pixels are R16G16B16 little-endian holding 14-bit values (0..16383), as JpegXRCodec expects:
 * EncodeJxrImg2 scales them to the full 16 bits of a 48bppRGB JPEG XR image, DecodeJxrImg2
 * converts any image jxrlib can turn into 48bppRGB and scales back to 14 bits.
 * Errors are jxrlib's codes (-101 out of memory, -103 output buffer too small); 0 is success.
 * The working buffers registered through SetStaticPtrC are only recorded, jxrlib allocates its
 * own memory. */
#include <stdlib.h>
#include <string.h>
#include <JXRGlue.h>

static void *slots[5];
static float quality = 0.6f;

int SetStaticPtrC(int slot, int size, void *ptr)
{
    if (slot == -1) { memset(slots, 0, sizeof slots); return 0; }
    if (slot < 0 || slot >= 5) return -1;
    slots[slot] = size > 0 ? ptr : NULL;
    return 0;
}

int SetQuality(float *q)
{
    if (*q < 0.0f || *q > 1.0f) return -1;
    quality = *q;
    return 0;
}

/* size = {width, height, channels}; len = pixel bytes; outLen: capacity in, bytes written out */
int EncodeJxrImg2(unsigned char *img, int *len, unsigned char *jxr, int *size, int *outLen)
{
    int w = size[0], h = size[1], i, n = size[0] * size[1] * 3;
    PKCodecFactory *factory = NULL;
    PKImageEncode *enc = NULL;
    struct WMPStream *stream = NULL;
    CWMIStrCodecParam scp;
    unsigned short *pix;
    ERR err;
    if (w <= 0 || h <= 0 || size[2] != 3 || *len < n * 2 || *outLen <= 0) return -1;
    pix = malloc((size_t)n * 2);
    if (!pix) return WMP_errOutOfMemory;
    for (i = 0; i < n; i++) {
        unsigned v = img[2 * i] | img[2 * i + 1] << 8;
        pix[i] = (unsigned short)((v > 16383 ? 16383 : v) << 2);
    }
    memset(&scp, 0, sizeof scp);
    scp.cfColorFormat = YUV_444; scp.bdBitDepth = BD_LONG; scp.bfBitstreamFormat = FREQUENCY;
    scp.bProgressiveMode = TRUE; scp.olOverlap = OL_ONE; scp.sbSubband = SB_ALL;
    /* quality 1 is lossless (QP index 1); lower qualities quantise more coarsely */
    scp.uiDefaultQPIndex = (U8)(1 + (1.0f - quality) * 254);
    err = PKCreateCodecFactory(&factory, WMP_SDK_VERSION);
    if (!err) err = factory->CreateCodec(&IID_PKImageWmpEncode, (void **)&enc);
    if (!err) err = CreateWS_Memory(&stream, jxr, (size_t)*outLen);
    if (!err) err = enc->Initialize(enc, stream, &scp, sizeof scp);
    if (!err) err = enc->SetPixelFormat(enc, GUID_PKPixelFormat48bppRGB);
    if (!err) err = enc->SetSize(enc, w, h);
    if (!err) err = enc->SetResolution(enc, 96.0f, 96.0f);
    if (!err) err = enc->WritePixels(enc, h, (U8 *)pix, w * 6);
    /* the container ends with the image data; the stream has seeked back to its header */
    if (!err) *outLen = (int)(enc->WMP.nOffImage + enc->WMP.nCbImage);
    if (enc) enc->Release(&enc);
    else if (stream) stream->Close(&stream);
    if (factory) factory->Release(&factory);
    free(pix);
    return err;
}

/* size = {width, height, channels}; outLen = capacity of pixels; jxrLen = bytes of jxr */
int DecodeJxrImg2(unsigned char *pixels, int *outLen, unsigned char *jxr, int *size, int *jxrLen)
{
    PKCodecFactory *factory = NULL;
    PKImageDecode *dec = NULL;
    PKFormatConverter *conv = NULL;
    struct WMPStream *stream = NULL;
    I32 w = 0, h = 0;
    PKRect rect;
    unsigned short *tmp = NULL;
    ERR err = PKCreateCodecFactory(&factory, WMP_SDK_VERSION);
    if (!err) err = factory->CreateCodec(&IID_PKImageWmpDecode, (void **)&dec);
    if (!err) err = CreateWS_Memory(&stream, jxr, (size_t)*jxrLen);
    if (!err) err = dec->Initialize(dec, stream);
    if (!err) { dec->fStreamOwner = TRUE; stream = NULL; err = dec->GetSize(dec, &w, &h); }
    if (!err && (w != size[0] || h != size[1] || (long)w * h * 6 > *outLen)) err = WMP_errBufferOverflow;
    if (!err) err = factory->CreateFormatConverter(&conv);
    if (!err) err = conv->Initialize(conv, dec, NULL, GUID_PKPixelFormat48bppRGB);
    /* jxrlib decodes whole 16-line macroblock rows, so the scratch buffer is rounded up */
    if (!err && !(tmp = malloc((size_t)(w + 16) * (h + 16) * 6))) err = WMP_errOutOfMemory;
    if (!err) {
        rect.X = 0; rect.Y = 0; rect.Width = w; rect.Height = h;
        err = conv->Copy(conv, &rect, (U8 *)tmp, w * 6);
    }
    if (!err) {
        long i;
        for (i = 0; i < (long)w * h * 3; i++) {
            pixels[2 * i] = (unsigned char)(tmp[i] >> 2);
            pixels[2 * i + 1] = (unsigned char)(tmp[i] >> 10);
        }
        *outLen = w * h * 6;
    }
    free(tmp);
    if (conv) conv->Release(&conv);
    if (dec) dec->Release(&dec);
    if (stream) stream->Close(&stream);
    if (factory) factory->Release(&factory);
    return err;
}
