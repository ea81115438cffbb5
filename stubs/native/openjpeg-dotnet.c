/* Stand-in for openjpeg-dotnet.dll (used by src/Measurement/OpenJpeg.cs), built as
 * libopenjpeg-dotnet.so. Our own small shim: the JPEG 2000 work is handed on to Debian's
 * libopenjp2 (build: libopenjp2-7-dev, run: libopenjp2-7).
 * MarshalledImage has the layout of the C# struct of the same name. Decoding gives 8-bit planar
 * components (component i at i*w*h); encoding reads the same planes and writes a raw J2K
 * codestream. The BOOL results are 4-byte ints, as the C# side marshals bool. */
#include <stdlib.h>
#include <string.h>
#include <openjpeg.h>

typedef struct {
    unsigned char *encoded;
    int length;
    unsigned char *decoded;
    int width;
    int height;
    int components;
} MarshalledImage;

typedef struct { unsigned char *buf; size_t len, cap, pos; } MemStream;

static OPJ_SIZE_T mem_read(void *dst, OPJ_SIZE_T n, void *user)
{
    MemStream *m = user;
    if (m->pos >= m->len) return (OPJ_SIZE_T)-1;
    if (n > m->len - m->pos) n = m->len - m->pos;
    memcpy(dst, m->buf + m->pos, n);
    m->pos += n;
    return n;
}

static OPJ_SIZE_T mem_write(void *src, OPJ_SIZE_T n, void *user)
{
    MemStream *m = user;
    if (m->pos + n > m->cap) {
        size_t cap = (m->pos + n) * 2;
        unsigned char *b = realloc(m->buf, cap);
        if (!b) return (OPJ_SIZE_T)-1;
        m->buf = b; m->cap = cap;
    }
    memcpy(m->buf + m->pos, src, n);
    m->pos += n;
    if (m->pos > m->len) m->len = m->pos;
    return n;
}

static OPJ_OFF_T mem_skip(OPJ_OFF_T n, void *user)
{
    MemStream *m = user;
    if (n < 0 && (OPJ_OFF_T)m->pos < -n) n = -(OPJ_OFF_T)m->pos;
    m->pos += n;
    return n;
}

static OPJ_BOOL mem_seek(OPJ_OFF_T n, void *user)
{
    MemStream *m = user;
    if (n < 0) return OPJ_FALSE;
    m->pos = (size_t)n;
    return OPJ_TRUE;
}

static opj_stream_t *mem_stream(MemStream *m, int input)
{
    opj_stream_t *s = opj_stream_create(OPJ_J2K_STREAM_CHUNK_SIZE, input ? OPJ_TRUE : OPJ_FALSE);
    opj_stream_set_user_data(s, m, NULL);
    opj_stream_set_user_data_length(s, m->len);
    opj_stream_set_read_function(s, mem_read);
    opj_stream_set_write_function(s, mem_write);
    opj_stream_set_skip_function(s, mem_skip);
    opj_stream_set_seek_function(s, mem_seek);
    return s;
}

int DotNetAllocEncoded(MarshalledImage *d)
{
    d->encoded = malloc(d->length > 0 ? d->length : 1);
    return d->encoded != NULL;
}

int DotNetAllocDecoded(MarshalledImage *d)
{
    d->decoded = malloc((size_t)d->width * d->height * d->components + 1);
    return d->decoded != NULL;
}

void DotNetFree(MarshalledImage *d)
{
    free(d->encoded); d->encoded = NULL;
    free(d->decoded); d->decoded = NULL;
}

int DotNetDecode(MarshalledImage *d)
{
    static const unsigned char jp2sig[] = { 0, 0, 0, 12, 'j', 'P', ' ', ' ' };
    MemStream m = { d->encoded, (size_t)d->length, (size_t)d->length, 0 };
    int isJp2 = d->length >= 8 && memcmp(d->encoded, jp2sig, 8) == 0;
    opj_codec_t *codec = opj_create_decompress(isJp2 ? OPJ_CODEC_JP2 : OPJ_CODEC_J2K);
    opj_stream_t *s = mem_stream(&m, 1);
    opj_dparameters_t p;
    opj_image_t *img = NULL;
    int ok = 0;
    opj_set_default_decoder_parameters(&p);
    if (d->length > 0 && opj_setup_decoder(codec, &p) && opj_read_header(s, codec, &img) &&
        opj_decode(codec, s, img) && opj_end_decompress(codec, s) && img->numcomps > 0) {
        int w = img->comps[0].w, h = img->comps[0].h, n = img->numcomps, c, i;
        ok = 1;
        for (c = 0; c < n; c++)
            if ((int)img->comps[c].w != w || (int)img->comps[c].h != h || !img->comps[c].data) ok = 0;
        free(d->decoded);
        d->decoded = ok ? malloc((size_t)w * h * n) : NULL;
        ok = ok && d->decoded;
        for (c = 0; ok && c < n; c++) {
            opj_image_comp_t *cp = &img->comps[c];
            int shift = cp->prec > 8 ? cp->prec - 8 : 0;
            int offset = cp->sgnd ? 1 << (cp->prec - 1) : 0;
            for (i = 0; i < w * h; i++) {
                int v = (cp->data[i] + offset) >> shift;
                d->decoded[(size_t)c * w * h + i] = (unsigned char)(v < 0 ? 0 : v > 255 ? 255 : v);
            }
        }
        if (ok) { d->width = w; d->height = h; d->components = n; }
    }
    if (img) opj_image_destroy(img);
    opj_stream_destroy(s);
    opj_destroy_codec(codec);
    return ok;
}

int DotNetEncode(MarshalledImage *d, int lossless)
{
    int w = d->width, h = d->height, n = d->components, c, i, ok, res = 1;
    opj_image_cmptparm_t cmpt[4];
    opj_cparameters_t p;
    opj_image_t *img;
    opj_codec_t *codec;
    opj_stream_t *s;
    MemStream m = { NULL, 0, 0, 0 };
    if (w <= 0 || h <= 0 || n <= 0 || n > 4 || !d->decoded) return 0;
    memset(cmpt, 0, sizeof cmpt);
    for (c = 0; c < n; c++) {
        cmpt[c].dx = cmpt[c].dy = 1;
        cmpt[c].w = w; cmpt[c].h = h; cmpt[c].prec = 8;
    }
    img = opj_image_create(n, cmpt, n >= 3 ? OPJ_CLRSPC_SRGB : OPJ_CLRSPC_GRAY);
    if (!img) return 0;
    img->x1 = w; img->y1 = h;
    for (c = 0; c < n; c++)
        for (i = 0; i < w * h; i++) img->comps[c].data[i] = d->decoded[(size_t)c * w * h + i];
    opj_set_default_encoder_parameters(&p);
    p.tcp_numlayers = 1; p.tcp_rates[0] = 0; p.cp_disto_alloc = 1;
    p.irreversible = !lossless;
    p.tcp_mct = n >= 3 ? 1 : 0;
    /* openjpeg refuses more resolution levels than the smaller side allows */
    while (res < 6 && (1 << res) <= (w < h ? w : h)) res++;
    p.numresolution = res;
    codec = opj_create_compress(OPJ_CODEC_J2K);
    s = mem_stream(&m, 0);
    ok = opj_setup_encoder(codec, &p, img) && opj_start_compress(codec, img, s) &&
         opj_encode(codec, s) && opj_end_compress(codec, s);
    opj_stream_destroy(s);
    opj_destroy_codec(codec);
    opj_image_destroy(img);
    free(d->encoded);
    d->encoded = ok ? m.buf : NULL;
    d->length = ok ? (int)m.len : 0;
    if (!ok) free(m.buf);
    return ok;
}
