/*
 * Builds small range and image slices in memory, opens them with BlobSliceDecoderFactory.Create
 * for each BinaryType, and checks what the returned decoders report. Range slices are written by
 * hand. A P20 slice is an index of line numbers and offsets followed by the line bytes, and a C10
 * slice is a header followed by fixed-size lines. The tests read back line counts, stored line
 * numbers and line streams from them. Image slices start from a generated bitmap, a JPEG, JPEG
 * 2000 tiles, a raw mosaic or a JPEG XR texture, and are checked through Decode, scaled Decode and
 * GetJPEGStream. C10 headers and trailers are also serialised and parsed back field by field.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Alrinor.Scanning.Mathematics;
using Alrinor.Scanning.Measurement;
using Alrinor.Scanning.Measurement.C10Format;
using Alrinor.Scanning.Measurement.Data;
using Alrinor.Scanning.Measurement.Decoders;
using Xunit;

namespace Alrinor.Scanning.Tests
{
    public partial class DecoderTests
    {
        [Fact]
        public void P20RangeSlice_GivesLineStreams()
        {
            // Two P20 lines numbered 10 and 11; their encoded lengths set the offsets written into
            // the index below.
            byte[][] lines = { Plain(P20Payload(10, SomePoint)), Plain(P20Payload(11, SomePoint)) };
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // Header of three Int32s, 12 bytes: the two leading 1s come back as NumElevation and
            // NumReturns, and the third is the line count.
            w.Write(1); w.Write(1); w.Write(lines.Length);
            // Line data begins after the header, one 12-byte index entry per line (Int32 number
            // plus Int64 offset) and 4 bytes of padding: 12 + 24 + 4 = 40 for two lines.
            long offset = 12 + 12 * lines.Length + 4;
            for (int i = 0; i < lines.Length; i++)
            {
                // Each entry pairs a line number with the absolute offset of its bytes, so the
                // second offset is 40 plus the first line's length.
                w.Write(10 + i); w.Write(offset);
                offset += lines[i].Length;
            }
            w.Write(0); // padding
            foreach (var l in lines) w.Write(l);
            // Rewound so the factory reads from the start of the header.
            ms.Position = 0;

            using (var decoder = BlobSliceDecoderFactory.Create<IRangeBlobSliceDecoder>(ms, BinaryType.P20Range))
            {
                Assert.Equal(2, decoder.NumLinesInBlobSlice);
                Assert.Equal(1, decoder.NumElevation);
                Assert.Equal(1, decoder.NumReturns);
                // StoredLineNumbers lists the numbers from the index, not the positions 0 and 1,
                // and GetLineStream is addressed by such a number.
                Assert.Equal(new[] { 10, 11 }, decoder.StoredLineNumbers);
                Assert.Equal(new[] { 10, 11 }, decoder.GetLineStreams().Select(P20Index).ToArray());
                Assert.Equal(10, P20Index(decoder.GetLineStream(10)));
            }

            // A copy cut to 38 bytes ends inside the padding, before the first line. It runs in a
            // task so that a decoder that blocked would make Wait time out after 10 seconds and
            // return false, failing Assert.Throws instead of hanging the test run.
            var cut = Task.Run(() => BlobSliceDecoderFactory.Create<IRangeBlobSliceDecoder>(new MemoryStream(ms.ToArray(), 0, 38), BinaryType.P20Range));
            // Task.Wait wraps the decoder's exception in AggregateException, and the inner
            // exception must be EndOfStreamException.
            Assert.IsType<EndOfStreamException>(Assert.Throws<AggregateException>(() => cut.Wait(10000)).InnerException);
        }

        /// <summary>
        /// Header for a split scan whose lines from firstBackScanLine on belong to the back pass;
        /// the other fields are fixed so the round-trip test can compare them.
        /// </summary>
        static C10ScanHeader C10Header(int numAz, int numEl, int firstBackScanLine)
        {
            return new C10ScanHeader
            {
                ScanType = C10ScanType.SCAN_MODE_FASTEST | C10ScanType.SCAN_MODE_SPLIT,
                Mode = C10ScanMode.MODE_SPLIT_SCANNING,
                NumAz = numAz,
                NumEl = numEl,
                FirstBackScanLine = firstBackScanLine,
                TargetLoc = SensorVector.FromXYZ(1, 2, 3),
                Window = new SensorWindow(0.5, 0.25, 1.5, 0.75),
                EndTime = new DateTime(2020, 5, 6, 7, 8, 9, 10, DateTimeKind.Utc),
                CompensatorState = true,
            };
        }

        [Fact]
        public void C10RangeSlice_GivesLineStreams_BackLinesInSpatialOrder()
        {
            var ms = new MemoryStream();
            ms.Write(C10Header(4, 1, 2).ToArray(), 0, C10ScanHeader.LENGTH);
            foreach (int spatial in new[] { 0, 1, 3, 2 }) // the back pass runs backwards
            {
                // C10Index reads the leading Int32 of a line, and the asserts compare it with the
                // spatial number the line was built from.
                byte[] line = C10Line(spatial, Pt(1, 1, 1, 1, 0));
                ms.Write(line, 0, line.Length);
            }
            ms.Position = 0;

            using (var decoder = BlobSliceDecoderFactory.Create<IRangeBlobSliceDecoder>(ms, BinaryType.C10Range))
            {
                Assert.Equal(4, decoder.NumLinesInBlobSlice);
                Assert.Equal(1, decoder.NumElevation);
                Assert.Equal(1, decoder.NumReturns);
                Assert.Equal(new[] { 0, 1, 2, 3 }, decoder.StoredLineNumbers);
                Assert.Equal(new[] { 0, 1, 3, 2 }, decoder.GetLineStreams().Select(C10Index).ToArray());
                Assert.Equal(2, C10Index(decoder.GetLineStream(2)));
                Assert.Equal(3, C10Index(decoder.GetLineStream(3)));
            }

            // 30000 lines of 4000 points pass 2 GiB; the two whole lines present are still given
            var big = new MemoryStream();
            big.Write(C10Header(30000, 4000, 30000).ToArray(), 0, C10ScanHeader.LENGTH);
            // SetLength zero-fills everything after the header, leaving exactly two whole lines of
            // 4000 points while the header still announces 30000 lines.
            big.SetLength(C10ScanHeader.LENGTH + 2 * C10RangeBlobSliceDecoder.GetBlobLineSize(4000));
            big.Position = 0;
            using (var decoder = BlobSliceDecoderFactory.Create<IRangeBlobSliceDecoder>(big, BinaryType.C10Range))
                Assert.Equal(2, decoder.GetLineStreams().Count());
        }

        static int C10Index(Stream lineStream)
        {
            return new BinaryReader(lineStream).ReadInt32();
        }

        [Fact]
        public void C10HeaderAndTrailer_RoundTrip()
        {
            byte[] bytes = C10Header(4, 2, 3).ToArray();
            Assert.Equal(C10ScanHeader.LENGTH, bytes.Length);
            // Parsing the bytes of ToArray must give back every field that C10Header set.
            var header = C10ScanHeader.FromStream(new BinaryReader(new MemoryStream(bytes)));
            Assert.Equal(C10ScanType.SCAN_MODE_FASTEST | C10ScanType.SCAN_MODE_SPLIT, header.ScanType);
            Assert.Equal(C10ScanMode.MODE_SPLIT_SCANNING, header.Mode);
            Assert.Equal(new[] { 4, 2, 3 }, new[] { header.NumAz, header.NumEl, header.FirstBackScanLine });
            Assert.Equal(3.0, header.TargetLoc.Z, 5);
            Assert.Equal(0.25, header.Window.Center.El, 5);
            Assert.Equal(1.5, header.Window.DeltaAz, 5);
            // DateTime equality compares ticks only, so the Utc kind set in C10Header plays no
            // part, but the milliseconds must survive the round trip.
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9, 10), header.EndTime);
            Assert.True(header.CompensatorState);

            var result = new Alrinor.Scanning.Data.RangeScanResult(Guid.NewGuid(), Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, DateTime.UtcNow)
            {
                NumAz = 10, NumEl = 3, NumOfBackScanLines = 4, ScanMode = Alrinor.Scanning.Data.ScanMode.Split,
                Window = new SensorWindow(0.5, 0.25, 1.5, 0.75), End = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc),
            };
            // FromResult derives FirstBackScanLine as NumAz minus NumOfBackScanLines: 10 - 4 = 6.
            header = C10ScanHeader.FromResult(result, null);
            Assert.Equal(C10ScanType.SCAN_MODE_FASTEST | C10ScanType.SCAN_MODE_SPLIT, header.ScanType);
            Assert.Equal(C10ScanMode.MODE_SPLIT_SCANNING, header.Mode);
            Assert.Equal(6, header.FirstBackScanLine);
            result.ScanMode = Alrinor.Scanning.Data.ScanMode.Profiler;
            // A profiler result has no C10 header mapping and throws.
            Assert.Throws<NotImplementedException>(() => C10ScanHeader.FromResult(result, null));

            var trailer = new C10ScanTrailer();
            // Two points are written into pinned memory through a raw pointer, and the buffer is
            // disposed only after CollectStatistics has read it.
            using (var buffer = new PinnedBuffer<HxScanPoint>(2))
            {
                unsafe
                {
                    var p = (HxScanPoint*)buffer.PointerToMemory;
                    p[0] = Pt(-1, 2, 3, 0.5f, ScanPointStatus.TiltValid);
                    p[1] = Pt(4, -5, 6, 0.25f, 0);
                }
                // Statistics are taken over the first two points, with 9 passed as the last line
                // number.
                trailer.CollectStatistics(9, buffer, 2);
            }
            byte[] trailerBytes = trailer.ToArray();
            Assert.Equal(C10ScanTrailer.LENGTH, trailerBytes.Length);
            var back = C10ScanTrailer.FromStream(new BinaryReader(new MemoryStream(trailerBytes)));
            // Each extreme comes from whichever point holds it: maxx 4 and minx -1, maxy 2 and
            // miny -5, maxz 6 and minz 3, and the fourth values 0.5 and 0.25.
            Assert.Equal(new[] { 4f, -1f, 2f, -5f, 6f, 3f, 0.5f, 0.25f },
                new[] { back.maxx, back.minx, back.maxy, back.miny, back.maxz, back.minz, back.maxe, back.mine });
            Assert.Equal(9, back.LastLineNumber);
            // Only the first point carries TiltValid, and the count comes out as 1.
            Assert.Equal(1, back.NumValidTiltLines);
        }

        // ---- image slices ----

        static byte[] Picture(ImageFormat format, int width = 4, int height = 2)
        {
            // Pixel (x, y) gets red 40x, green 100y and blue 200, so (3, 1) is (120, 100, 200).
            using (var bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        bitmap.SetPixel(x, y, System.Drawing.Color.FromArgb(40 * x, 100 * y, 200));
                var ms = new MemoryStream();
                bitmap.Save(ms, format);
                return ms.ToArray();
            }
        }

        static IImageBlobSliceDecoder ImageSlice(byte[] data, BinaryType type)
        {
            // The stream is read-only and created with publiclyVisible true, so GetBuffer is
            // allowed on it.
            return BlobSliceDecoderFactory.Create<IImageBlobSliceDecoder>(new MemoryStream(data, 0, data.Length, false, true), type);
        }

        [Fact]
        public void P20ImageSlices_DecodeToBitmapScaledBmpAndJpeg()
        {
            byte[] bmp = Picture(ImageFormat.Bmp);
            BitmapImage image = ImageSlice(bmp, BinaryType.P20Image).Decode();
            Assert.Equal(4, image.Width);
            byte r, g, b;
            image.GetPixel(3, 1, out r, out g, out b);
            Assert.Equal(new byte[] { 120, 100, 200 }, new[] { r, g, b });

            // Decode with a size returns encoded image bytes rather than a BitmapImage, and
            // ImageUtils reads the 2 × 1 size back from them.
            byte[] scaled = ImageSlice(bmp, BinaryType.P20Image).Decode(2, 1);
            Assert.Equal(2, ImageUtils.GetImageWidth(scaled));
            Assert.Equal(1, ImageUtils.GetImageHeigth(scaled));

            // A BMP input is re-encoded, so the stream starts with the JPEG start-of-image marker
            // FF D8.
            Stream jpeg = ImageSlice(bmp, BinaryType.P20Image).GetJPEGStream();
            Assert.Equal(0xFF, jpeg.ReadByte());
            Assert.Equal(0xD8, jpeg.ReadByte());

            byte[] jpg = Picture(ImageFormat.Jpeg);
            Assert.Equal(4, ImageSlice(jpg, BinaryType.P20ImageCompressed).Decode().Width);
            // An external camera JPEG asked for at 2 × 4 comes back 2 pixels wide.
            byte[] turned = ImageSlice(jpg, BinaryType.ExtCamImage).Decode(2, 4);
            Assert.Equal(2, ImageUtils.GetImageWidth(turned));
            var passed = new MemoryStream();
            ImageSlice(jpg, BinaryType.ExtCamImage).GetJPEGStream().CopyTo(passed);
            // GetJPEGStream hands back the external camera JPEG byte for byte.
            Assert.Equal(jpg, passed.ToArray());

            // Ten zero bytes are not an image, and Decode throws InvalidDataException.
            Assert.Throws<InvalidDataException>(() => ImageSlice(new byte[10], BinaryType.P20Image).Decode());
        }

        /// <summary>
        /// Writes a C10 image slice: a header of zeroed and fixed fields, four tile-length slots,
        /// the width, the height and further fields, then the tile bytes in the order given.
        /// </summary>
        static byte[] C10Image(int width, int height, params byte[][] tiles)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(0u);
            w.Write(new byte[32]);
            foreach (ushort v in new ushort[] { 2021, 3, 0, 4, 5, 6, 7, 8 }) w.Write(v);
            w.Write(1234);
            w.Write(new byte[32]);
            w.Write(new byte[4 * 28 * 2 + 4 * 2 + 4 + 4 + 4 + 4 + 2 + 2]);
            // One length per tile slot; slots past the number of tiles hold 0, so the raw case
            // fills only the first.
            for (int i = 0; i < 4; i++) w.Write(i < tiles.Length ? (uint)tiles[i].Length : 0u);
            w.Write(width); w.Write(height); w.Write(10);
            w.Write(new byte[4 * 4 + 3 * 4]);
            w.Write(new byte[] { 0, 1, 2, 0 });
            foreach (var t in tiles) w.Write(t);
            return ms.ToArray();
        }

        static byte[] Tile(byte value)
        {
            // A 2 × 2 tile with every pixel drawn as (value, 0, 0), stored as JPEG 2000.
            var tile = new BitmapImage(2, 2);
            for (int x = 0; x < 2; x++)
                for (int y = 0; y < 2; y++)
                    tile.DrawPixel(x, y, value, 0, 0);
            return OpenJpeg.BitMapToJ2K(tile);
        }

        [Fact]
        public void C10ImageSlices_DecodeJ2kTilesAndRawBayer()
        {
            // a Bayer mosaic starting with red: red 200, green 100, blue 50
            byte[] j2k = C10Image(4, 4, Tile(200), Tile(100), Tile(100), Tile(50));
            // Raw 4 × 4 mosaic with row i / 4 and column i % 4: even rows alternate 200 and 100,
            // odd rows alternate 100 and 50.
            byte[] raw = C10Image(4, 4, Enumerable.Range(0, 16)
                .Select(i => (byte)((i / 4) % 2 == 0 ? (i % 2 == 0 ? 200 : 100) : (i % 2 == 0 ? 100 : 50))).ToArray());
            foreach (byte[] slice in new[] { j2k, raw })
            {
                BitmapImage image = ImageSlice(slice, BinaryType.C10Image).Decode();
                Assert.Equal(4, image.Width);
                Assert.Equal(4, image.Height);
                byte r, g, b;
                // Both encodings must demosaic to the same colour at (1, 2).
                image.GetPixel(1, 2, out r, out g, out b);
                Assert.Equal(new byte[] { 200, 100, 50 }, new[] { r, g, b });
            }

            // The JPEG stream of a J2K slice must load as a JPEG that keeps the full width of 4
            // pixels.
            using (var jpeg = new Bitmap(ImageSlice(j2k, BinaryType.C10Image).GetJPEGStream()))
            {
                Assert.Equal(ImageFormat.Jpeg.Guid, jpeg.RawFormat.Guid);
                Assert.Equal(4, jpeg.Width);
            }
        }

        [Fact]
        public void P20HdrImageSlice_DecodesJpegXr()
        {
            var texture = new Texture(Texture.Format.R16G16B16, 4, 2);
            for (int x = 0; x < 4; x++)
                for (int y = 0; y < 2; y++)
                    texture.SetPixel(x, y, (200 - 20 * y) << 6, (100 + 20 * y) << 6, 50 << 6);
            var output = new byte[4096];
            int length;
            Alrinor.Scanning.Algorithm.JpegXRCodec.Encode(texture, output, out length);
            // Encode reports how much of the 4096-byte buffer it used, and only those bytes form
            // the slice.
            byte[] jxr = output.Take(length).ToArray();

            BitmapImage image = ImageSlice(jxr, BinaryType.P20ImageHdrCompressed).Decode();
            Assert.Equal(4, image.Width);
            // A negative height marks rows that are stored top-down.
            Assert.Equal(-2, image.Height); // top-down
            // 54 is the size of the BMP file and info headers, so index 54 is the first pixel,
            // stored in BGR order; the ranges allow for lossy coding.
            Assert.InRange(image.BitmapArray[54], 48, 52);     // blue
            Assert.InRange(image.BitmapArray[54 + 2], 198, 202); // red
            byte r, g, b;
            image.GetPixel(1, 1, out r, out g, out b); // the second row, top-down
            Assert.InRange(r, 178, 182);
            Assert.InRange(g, 118, 122);
            int tr, tg, tb;
            Alrinor.Scanning.Algorithm.JpegXRCodec.Decode(jxr, false).GetPixel(1, 1, out tr, out tg, out tb);
            // The slice decoder must give exactly the bytes that JpegXRCodec.Decode with false
            // gives for the same pixel.
            Assert.Equal(new[] { r, g, b }, new[] { (byte)tr, (byte)tg, (byte)tb });

            byte[] scaled = ImageSlice(jxr, BinaryType.P20ImageHdrCompressed).Decode(2, 1);
            Assert.Equal(2, ImageUtils.GetImageWidth(scaled));

            Alrinor.Scanning.Algorithm.JpegXRCodec.Encode(new Texture(Texture.Format.R16G16B16, 5, 2), output, out length);
            // An odd width of 5 must also scale to a width of 2.
            Assert.Equal(2, ImageUtils.GetImageWidth(ImageSlice(output.Take(length).ToArray(), BinaryType.P20ImageHdrCompressed).Decode(2, 1)));
        }
    }
}
