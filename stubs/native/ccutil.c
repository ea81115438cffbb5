/* Stand-in for ccutil.dll (used by src/Measurement/CCUTIL.cs through ImageUtils.RawToBmp), built
 * as libccutil.so. Our own code, no outside library. Only CCU_Colorize is exported: a bilinear
 * demosaic of an 8-bit Bayer mosaic into unpadded 24-bit BGR rows, row i of the output from
 * row i of the input. The start colour names the filter at pixel (0,0): RED = RG/GB,
 * GREENR = GR/BG, BLUE = BG/GR, GREENB = GB/RG. Each missing colour is the mean of the pixels
 * of that colour among the 3x3 neighbours. The red, green and blue luminances are gains; the
 * stand-in does not apply saturation, brightness or contrast. Returns 0, or -1 for input it
 * does not handle (pixel width other than 8, a filter other than CFA BAYER). */

typedef struct {
    int CFAType;
    int StartColor;
    double RedLuminance, GreenLuminance, BlueLuminance;
    double Saturation, Brightness, Contrast;
} CCU_ColorParms;

/* colour (0 red, 1 green, 2 blue) of the filter at (x, y) */
static int filter(int start, int x, int y)
{
    static const int pattern[4][4] = { {0, 1, 1, 2}, {1, 0, 2, 1}, {2, 1, 1, 0}, {1, 2, 0, 1} };
    return pattern[start & 3][(y & 1) * 2 + (x & 1)];
}

int CCU_Colorize(const unsigned char *in, unsigned char *out, unsigned short pixelWidth,
                 unsigned short width, unsigned short height, const CCU_ColorParms *cp)
{
    const double gain[3] = { cp->RedLuminance, cp->GreenLuminance, cp->BlueLuminance };
    int x, y, c, dx, dy;
    if (pixelWidth != 8 || cp->CFAType != 0) return -1;
    for (y = 0; y < height; y++)
        for (x = 0; x < width; x++)
            for (c = 0; c < 3; c++) {
                int sum = 0, n = 0;
                double v;
                for (dy = -1; dy <= 1; dy++)
                    for (dx = -1; dx <= 1; dx++) {
                        int xx = x + dx, yy = y + dy;
                        if (xx < 0 || yy < 0 || xx >= width || yy >= height) continue;
                        if (filter(cp->StartColor, xx, yy) != c) continue;
                        if (filter(cp->StartColor, x, y) == c && (dx || dy)) continue;
                        sum += in[yy * width + xx]; n++;
                    }
                v = n ? gain[c] * sum / n : 0;
                out[(y * width + x) * 3 + 2 - c] = (unsigned char)(v > 255 ? 255 : v < 0 ? 0 : v + 0.5);
            }
    return 0;
}
