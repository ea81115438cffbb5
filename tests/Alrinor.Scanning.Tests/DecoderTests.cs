/*
 * Checks the binary decoders and the image helpers against inputs that the tests build byte by
 * byte: P20 and C10 scan lines with their geometry and timing, E57 text output, BMP creation and
 * editing, cube map encoding, range-to-depth conversion, and PiCi lookup table files and names.
 * Each builder writes fields in exactly the order the matching decoder reads them, so a layout
 * change in a decoder has to be mirrored in its builder here. Lines come from
 * DecompressedLineFactory, take their bytes through ReadLine, and are then decoded either whole by
 * DecodeLine or point by point by DecodePoint.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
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
        // ---- P20 lines, in the layout of P20LineDecoderV1 ----

        static byte[] P20Payload(int spatialIndex, params float[][] points)
        {
            // Writes format version 1, which the decoding tests read without error.
            return P20Payload(1u, spatialIndex, points);
        }

        /// <summary>
        /// Writes one P20 line body in the order the decoder reads it. The fields are: version,
        /// elevation and return counts, and the time index, written as spatial index + 100 so the
        /// two can be told apart. Then come the spatial index, face and API byte, three floats (the
        /// last read back as the temperature), and first and last point stamps. Next are a byte
        /// with the PPS-out stamp and its id 7, and a count of 1 with the single PPS-in stamp. Each
        /// point follows as az, el, range and intensity floats plus a status byte.
        /// </summary>
        static byte[] P20Payload(uint version, int spatialIndex, params float[][] points)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(version);
            w.Write(points.Length); w.Write(1);          // elevations, returns
            w.Write(spatialIndex + 100); w.Write(spatialIndex);
            w.Write((byte)Face.II); w.Write((byte)1);     // face, API bit
            w.Write(0.01f); w.Write(-0.02f); w.Write(21.5f);
            w.Write(1000000UL); w.Write(1000200UL);        // first and last point time stamp
            w.Write((byte)1); w.Write(999999UL); w.Write(7u);
            w.Write((ushort)1); w.Write(1000100UL); w.Write(8u);
            foreach (var p in points)
            {
                // The status travels inside the float array and is narrowed to a single byte, so
                // only values from 0 to 255 keep their meaning.
                w.Write(p[0]); w.Write(p[1]); w.Write(p[2]); w.Write(p[3]); w.Write((byte)p[4]);
            }
            return ms.ToArray();
        }

        static byte[] Plain(byte[] payload)
        {
            // Plain framing is a 4-byte length that counts itself plus the payload; for example,
            // 100 payload bytes give 104.
            return BitConverter.GetBytes(payload.Length + 4).Concat(payload).ToArray();
        }

        static byte[] Protected(byte[] payload)
        {
            // Protected framing is the sync magic, the payload length, a CRC-8 over just those 4
            // length bytes, a CRC-32 over the payload, and then the payload itself.
            byte[] length = BitConverter.GetBytes(payload.Length);
            return BitConverter.GetBytes(P20DecompressedLine.SyncMagic).Concat(length)
                .Concat(new[] { CRCCalculator.Crc8(length, 0, 4) })
                .Concat(BitConverter.GetBytes(CRCCalculator.Crc32(payload, 0, payload.Length)))
                .Concat(payload).ToArray();
        }

        static P20DecompressedLine ReadP20(byte[] data, int numEl = 1)
        {
            // numEl is the elevation count the line is created for; each test passes the same
            // number of points it wrote into the payload.
            var line = (P20DecompressedLine)DecompressedLineFactory.Create(BinaryType.P20Range, numEl, 1);
            // Version and body errors surface only later, in DecodeLine; ReadLine reports framing
            // and checksum errors.
            line.ReadLine(new MemoryStream(data));
            return line;
        }

        static readonly float[] SomePoint = { 0.1f, 0.2f, 5f, 0.5f, 0 };

        [Fact]
        public void P20Line_DecodesPointsAndLineData()
        {
            // The first status byte is 0x1F | (3 << 5) = 127. Its five low bits come back as the
            // five flags checked below, and the 3 in the bits above comes back as SNRDomain.
            var line = ReadP20(Plain(P20Payload(5,
                new float[] { 0.1f, 0.2f, 10f, 0.003f, 0x1F | (3 << 5) },
                new float[] { 0.3f, -0.4f, 0f, -1f, 0 })), 2);

            // The second point has range 0 and intensity -1; it is reported invalid, its intensity
            // becomes InvalidIntensity, and with status 0 its flags stay clear.
            Assert.False(line.DecodePoint(1));
            Assert.True(line.DecodePoint(0));
            Assert.Equal(new[] { 0.1f, 0.3f }, line.Az);
            Assert.Equal(new[] { 0.2f, -0.4f }, line.El);
            Assert.Equal(new[] { 10f, 0f }, line.Range);
            Assert.Equal(0.7f, line.Intensity[0], 4);
            Assert.Equal(P20DecompressedLine.InvalidIntensity, line.Intensity[1]);
            Assert.True(line.ADCOverflow[0] && line.CorrelationBoundariesReached[0] && line.ArtifactDistanceOrMixedPixel[0]
                && line.ArtifactSNR[0] && line.Ambiguity[0]);
            Assert.False(line.ADCOverflow[1] || line.Ambiguity[1]);
            Assert.Equal(3, line.SNRDomain[0]);
            // Both points count as absolute points, including the invalid one.
            Assert.Equal(2, line.DecoderStatistics.NumberOfAbsolutePoints);

            // These values come from the line header: time index 105 is the written spatial index
            // 5 plus 100, and the stamps are the ones P20Payload wrote.
            Assert.Equal(5, line.LineSpatialIndex);
            Assert.Equal(105, line.LineTimeIndex);
            Assert.Equal(Face.II, line.LineFace);
            Assert.True(line.TiltValid);
            Assert.Equal(21.5f, line.Temperature);
            Assert.Equal(1000200UL, line.LastPointTimeStamp);
            Assert.Equal(7u, line.PpsOutTimeStamp.Id);
            Assert.Equal(1000100UL, line.PpsInTimeStamps.Single().TimeStamp);

            // ShallowCopy shares the PPS-in list with the original instead of copying it, so a
            // change made through either object shows in both.
            var copy = (IP20DecompressedLine)line.ShallowCopy();
            Assert.Same(line.PpsInTimeStamps, copy.PpsInTimeStamps);
        }

        [Fact]
        public void P20Line_WithProtectionHeader_ChecksItsChecksums()
        {
            // Checksums are checked in ReadLine, and the same line object is reused for every
            // read. Flipping the last payload byte breaks the CRC-32 and throws "Corrupted line
            // data".
            byte[] data = Protected(P20Payload(3, SomePoint));
            var line = ReadP20(data);
            line.DecodeLine();
            Assert.Equal(3, line.LineSpatialIndex);

            data[data.Length - 1] ^= 0xFF;
            var ex = Assert.Throws<InvalidDataException>(() => line.ReadLine(new MemoryStream(data)));
            Assert.Equal("Corrupted line data", ex.Message);

            // A fresh buffer keeps the payload intact, so only the header checksum can fail this
            // time.
            data = Protected(P20Payload(3, SomePoint));
            data[8] ^= 0xFF; // header checksum
            Assert.Throws<InvalidDataException>(() => line.ReadLine(new MemoryStream(data)));
        }

        [Fact]
        public void P20Line_RefusesUnknownVersionAndShortBody()
        {
            // An unknown version passes ReadLine and fails only in DecodeLine, with
            // NotImplementedException.
            var line = ReadP20(Plain(P20Payload(99u, 0, SomePoint)));
            Assert.Equal("Invalid version", Assert.Throws<NotImplementedException>(() => line.DecodeLine()).Message);

            // Because a float array cannot convert to int, this call takes the int overload, which
            // writes version 1, spatial index 0 and two points. Dropping the last byte removes the
            // second point's status. Plain then frames the shorter body, so the framing stays
            // consistent and only DecodeLine notices the short body.
            byte[] payload = P20Payload(0, SomePoint, SomePoint);
            line = ReadP20(Plain(payload.Take(payload.Length - 1).ToArray()));
            Assert.Throws<InvalidDataException>(() => line.DecodeLine());
        }

        [Fact]
        public void P20Line_WrongLicenceKeyIsRefused()
        {
            // A wrong key makes the factory throw a plain Exception with the message
            // "Authentication Failed".
            var ex = Assert.Throws<Exception>(() => DecompressedLineFactory.Create(BinaryType.P20Range, 2, 1, "not a key"));
            Assert.Equal("Authentication Failed", ex.Message);
        }

        /// <summary>
        /// Reads and decodes one line from the stream into a line created for one elevation and one
        /// return, and returns its spatial index.
        /// </summary>
        static int P20Index(Stream lineStream)
        {
            var line = (P20DecompressedLine)DecompressedLineFactory.Create(BinaryType.P20Range, 1, 1);
            line.ReadLine(lineStream);
            line.DecodeLine();
            return line.LineSpatialIndex;
        }

        [Fact]
        public void PointGeometryAndTime()
        {
            // These three points pin down the axes: az π/2, el 0, range 10 lands on X = 10; az 0,
            // el π/2, range 2 on Z = 2; and az 0, el 0, range 3 on Y = 3.
            var line = ReadP20(Plain(P20Payload(0,
                new[] { (float)(Math.PI / 2), 0f, 10f, 0.5f, 0 },
                new[] { 0f, (float)(Math.PI / 2), 2f, 0.5f, 0 },
                new[] { 0f, 0f, 3f, 0.5f, 0 })), 3);
            line.DecodeLine();

            Assert.Equal(10f, line.X()[0], 4);
            Assert.Equal(3f, line.Y()[2], 4);
            Assert.Equal(2f, line.Z()[1], 4);
            // Every return of every elevation is converted.
            var twoReturns = new P20DecompressedLine(1, 2);
            twoReturns.Range[1] = 4f;
            twoReturns.El[1] = (float)(Math.PI / 2);
            Assert.Equal(4f, twoReturns.Z()[1], 4);
            // The expected value fits stamps counted in microseconds since the Unix epoch. The
            // first stamp is 1 000 000 and the last 1 000 200, so point 1 of three lies halfway at
            // 1 000 100 µs, which is 1 s plus 1000 ticks of 100 ns.
            Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 1, DateTimeKind.Utc).AddTicks(1000),
                line.InterpolatePointTimeStamp(1));
        }

        // ---- C10 ----

        static HxScanPoint Pt(float x, float y, float z, float intensity, ScanPointStatus status)
        {
            return new HxScanPoint { X = x, Y = y, Z = z, Intensity = intensity, Status = status };
        }

        /// <summary>
        /// C10 line layout: an int line index, then for each point X, Y, Z and intensity as floats
        /// and the status as an int.
        /// </summary>
        static byte[] C10Line(int index, params HxScanPoint[] points)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(index);
            foreach (var p in points)
            {
                w.Write(p.X); w.Write(p.Y); w.Write(p.Z); w.Write(p.Intensity); w.Write((int)p.Status);
            }
            return ms.ToArray();
        }

        [Fact]
        public void C10Line_DecodesPointsAndMarksInvalidOnes()
        {
            var line = (C10DecompressedLine)DecompressedLineFactory.Create(BinaryType.C10Range, 2, 1);
            line.ReadLine(new MemoryStream(C10Line(7,
                Pt(3, 4, 12, 0.5f, ScanPointStatus.DirectionUp),
                Pt(1, 1, 1, 0.2f, ScanPointStatus.DirectionUp | ScanPointStatus.IgnorePoint))));
            line.DecodeLine();

            Assert.Equal(7, line.LineSpatialIndex);
            // Range is the length of the vector, 13 for (3, 4, 12). Az is atan2(X, Y), and el is
            // atan2(Z, 5), where 5 is the horizontal length of (3, 4).
            Assert.Equal(13f, line.Range[0], 4);
            Assert.Equal((float)Math.Atan2(3, 4), line.Az[0], 5);
            Assert.Equal((float)Math.Atan2(12, 5), line.El[0], 5);
            Assert.Equal(0.5f, line.Intensity[0]);
            // A point flagged IgnorePoint decodes with -1 for both range and intensity.
            Assert.Equal(-1f, line.Range[1]);
            Assert.Equal(-1f, line.Intensity[1]);

            // a back line is stored upside down, and a scan error makes a point invalid
            line.ReadLine(new MemoryStream(C10Line(8, Pt(0, 1, 0, 0.1f, ScanPointStatus.ScanError), Pt(0, 2, 0, 0.2f, 0))));
            Assert.True(line.BackLine);
            // Because the order is reversed, index 0 holds the point written second (range 2) and
            // index 1 holds the ScanError point.
            Assert.True(line.DecodePoint(0));
            Assert.Equal(2f, line.Range[0]);
            Assert.False(line.DecodePoint(1));

            // The copy constructor keeps BackLine, and the copy and the original are disposed
            // separately.
            using (var copy = new C10DecompressedLine(line))
                Assert.True(copy.BackLine);
            line.Dispose();
        }

        [Fact]
        public void E57Export_WritesDecodedPoints()
        {
            // The single point at az 0, el 0, range 3 becomes (0, 3, 0), which is how the first
            // point line of the file begins.
            var line = ReadP20(Plain(P20Payload(0, new[] { 0f, 0f, 3f, 0.5f, 0 })));
            line.DecodeLine();
            string path = Path.GetTempFileName();
            try
            {
                // A non-zero handle marks a writer that opened successfully, and every later call
                // takes that handle.
                ulong handle = E57Writer.New(path);
                Assert.NotEqual(0UL, handle);
                // AcquisitionTime is in seconds since the Unix epoch, so a time one day after it
                // gives 86400, which shows up again in the scan line of the file.
                int scan = E57Writer.WriteScanHeader(handle, new E57Writer.ScanMetaData
                {
                    Name = "scan", ScanGuid = "g1", AcquisitionTime = E57Writer.GetSecondsSinceEpoch(new DateTime(1970, 1, 2)),
                    Rotation = new E57Writer.Quaternion { w = 1 }, NumAz = 1, NumEl = 1,
                });
                Assert.True(E57Writer.WriteScanLineData(handle, line.LineSpatialIndex, 1, line.X(), line.Y(), line.Z(), line.Intensity));
                Assert.True(E57Writer.FinalizeScanLineData(handle, scan));
                int image = E57Writer.WriteImageHeader(handle, E57Writer.Image2DProjection.Spherical,
                    new E57Writer.ImageMetaData { Name = "pic", ScanGuid = "g1", ImageSize = 2, Width = 1, Height = 1 });
                Assert.True(E57Writer.WriteImageData(handle, E57Writer.Image2DProjection.Spherical, image, 2, new byte[] { 65, 66 }));
                Assert.True(E57Writer.Release(handle));

                // The written file is plain text. It holds a scan header, a line header with
                // spatial index 0 and count 1, one text line per point, the scan end, an image
                // header with the projection written as 3, and the image bytes 65 and 66 as the
                // text AB.
                string[] text = File.ReadAllLines(path);
                Assert.StartsWith("scan 0 name=scan", text[1]);
                Assert.Contains("time=86400", text[1]);
                Assert.Equal("line 0 1", text[2]);
                Assert.StartsWith("0 3 0 0.9", text[3]);
                Assert.Equal("endscan 0", text[4]);
                Assert.StartsWith("image 0 projection=3 name=pic", text[5]);
                Assert.Equal(new[] { "imagedata 3 0 2", "AB", "end" }, text.Skip(6).ToArray());
            }
            finally
            {
                File.Delete(path);
            }
        }

        // ---- bitmaps ----

        [Fact]
        public void BitmapImage_PixelsAndRescale()
        {
            // Row 1 gets a distinct colour in every column and row 0 is grey. The grey pixels are
            // drawn through GetPixelOffset, the other way DrawPixel can address a pixel.
            var image = new BitmapImage(6, 2);
            for (int x = 0; x < 6; x++)
            {
                image.DrawPixel(x, 1, (byte)(10 * x + 1), (byte)(10 * x + 2), (byte)(10 * x + 3));
                image.DrawPixel(image.GetPixelOffset(x, 0), 9, 9, 9);
            }
            // Shrinking 6 columns to 4 reads source column floor(x × 6 / 4). Column 1 gives 1.5 →
            // 1 and column 3 gives 4.5 → 4, matching the expected colours.
            var small = new BitmapImage(image.BitmapArray).Rescale(4, 1);
            byte r, g, b;
            small.GetPixel(1, 0, out r, out g, out b);
            Assert.Equal(new byte[] { 11, 12, 13 }, new[] { r, g, b }); // source pixel 1
            small.GetPixel(3, 0, out r, out g, out b);
            Assert.Equal(new byte[] { 41, 42, 43 }, new[] { r, g, b }); // source pixel 4

            // A top-down image rescales into a top-down image whose header counts the bytes it has.
            var topDown = new BitmapImage(2, -2);
            topDown.DrawPixel(0, 0, 7, 8, 9);
            var scaled = topDown.Rescale(1, 2);
            scaled.GetPixel(0, 0, out r, out g, out b);
            Assert.Equal(new byte[] { 7, 8, 9 }, new[] { r, g, b });
            // Bytes 2 to 5 of a BMP header hold the file size, so after the rescale they must
            // equal the length of the new array.
            Assert.Equal(scaled.BitmapArray.Length, BitConverter.ToInt32(scaled.BitmapArray, 2));
        }

        static byte[] Pixel(byte[] bmp, int line, int column)
        {
            // top-down line numbering, as ImageUtils uses it
            int width = ImageUtils.GetImageWidth(bmp), height = ImageUtils.GetImageHeigth(bmp);
            // BMP rows are padded to a multiple of 4 bytes after the 54-byte header; for example,
            // width 5 gives 15 → 16 bytes. With a positive height the bottom line is stored first,
            // so the line number is reversed.
            int stride = (width * 3 + 3) / 4 * 4;
            int row = height > 0 ? height - line - 1 : line;
            return bmp.Skip(54 + row * stride + column * 3).Take(3).ToArray();
        }

        [Fact]
        public void ImageUtils_EditsBitmaps()
        {
            // Four by two pixels of 3 bytes give 24 data bytes. Rows of 12 bytes need no padding,
            // and the file starts with "BM".
            byte[] bmp = ImageUtils.RgbToBmp(Enumerable.Range(0, 4 * 2 * 3).Select(i => (byte)i).ToArray(), 4, 2);
            Assert.Equal(54 + 24, bmp.Length);
            Assert.Equal(new byte[] { 0x42, 0x4D }, bmp.Take(2).ToArray());
            Assert.Equal(new byte[] { 0, 1, 2 }, Pixel(bmp, 1, 0));

            ImageUtils.FlipBmpVertical(bmp, 4, 2);
            Assert.Equal(new byte[] { 0, 1, 2 }, Pixel(bmp, 0, 0));

            // InvertBitmap turns each byte b into 255 - b. Inverting the 1 × 1 rectangle at the
            // origin then restores that one pixel.
            ImageUtils.InvertBitmap(bmp);
            Assert.Equal(new byte[] { 255, 254, 253 }, Pixel(bmp, 0, 0));
            ImageUtils.InvertRectangle(bmp, 0, 0, 1, 1);
            Assert.Equal(new byte[] { 0, 1, 2 }, Pixel(bmp, 0, 0));

            byte[] canvas = ImageUtils.CreateBitmap(8, 8);
            // Colours are stored blue first, so Color(1, 2, 3) reads back as 3, 2, 1 on the
            // border, while the inside at (4, 4) stays black.
            ImageUtils.DrawRectangleBorder(canvas, 2, 2, 4, 4, 2, System.Drawing.Color.FromArgb(1, 2, 3));
            Assert.Equal(new byte[] { 3, 2, 1 }, Pixel(canvas, 1, 1));
            Assert.Equal(new byte[] { 0, 0, 0 }, Pixel(canvas, 4, 4));

            byte[] grey = ImageUtils.CreateBitmap(4, 1);
            // The packed map entry is split into three bytes, highest first, and the lookup turns
            // that colour back into grey level 77. The second check does the same for level 40
            // through the separate blue, green and red maps.
            int key = ImageUtils.CycloneIntensityMapAll[77];
            grey[54] = (byte)(key >> 16); grey[55] = (byte)(key >> 8); grey[56] = (byte)key;
            ImageUtils.PseudoColorsToScaleLookup(grey, Alrinor.Scanning.Data.IntensityColorMap.Cyclone);
            Assert.Equal(new byte[] { 77, 77, 77 }, Pixel(grey, 0, 0));
            grey[54] = ImageUtils.IntensityMapBlue[40]; grey[55] = ImageUtils.IntensityMapGreen[40]; grey[56] = ImageUtils.IntensityMapRed[40];
            ImageUtils.PseudoColorsToScale(grey);
            Assert.Equal(new byte[] { 40, 40, 40 }, Pixel(grey, 0, 0));

            byte[] rotated = ImageUtils.RotateBitmap(bmp, 4, 2, Math.PI, 1);
            Assert.Equal(bmp.Skip(54 + 12 + 3).Take(3), rotated.Skip(54 + 12 + 9).Take(3)); // (1,1) turns to (3,1)
            // With angle 0 and factor 2, the result is 8 pixels wide and keeps the first stored
            // pixel unchanged.
            byte[] zoomed = ImageUtils.RotateBitmap(bmp, 8, 4, 0, 2);
            Assert.Equal(8, ImageUtils.GetImageWidth(zoomed));
            Assert.Equal(bmp.Skip(54).Take(3), zoomed.Skip(54).Take(3));
        }

        [Fact]
        public void ImageUtils_MergeImageInCanvas_CopiesTopDownImagesInsideTheCanvas()
        {
            byte[] image = ImageUtils.CreateBitmap(4, -2); // top-down
            for (int i = 54; i < image.Length; i++) image[i] = 200;
            image[54] = 7; // line 0, column 0

            byte[] canvas = ImageUtils.MergeImageInCanvas(image, 2, 1, 5, 2);
            Assert.Equal(54 + 16 * 2, canvas.Length);
            Assert.Equal(new byte[] { 7, 200, 200 }, Pixel(canvas, 1, 2));
            Assert.Equal(new byte[] { 200, 200, 200 }, Pixel(canvas, 1, 4));
            Assert.Equal(new byte[] { 0, 0, 0 }, Pixel(canvas, 1, 1));
            Assert.Equal(new byte[] { 0, 0, 0 }, Pixel(canvas, 0, 2));
            Assert.Equal(0, canvas[54 + 15]); // padding stays free
        }

        // ---- cube maps ----

        static CubeMap SomeCubeMap()
        {
            // Each face byte is set to f × 50 + i, wrapping past 255 through the byte cast, so
            // every face and every byte position holds a different pattern to compare.
            var map = new CubeMap(3, Alrinor.Scanning.Measurement.Data.PixelFormat.I_F32);
            for (int f = 0; f < CubeMap.NumOfFaces; f++)
                for (int i = 0; i < map.Face(f).Data.Length; i++)
                    map.Face(f).Data[i] = (byte)(f * 50 + i);
            return map;
        }

        [Fact]
        public void CubeMaps_RoundTripThroughCodecAndArchive()
        {
            CubeMap map = SomeCubeMap();
            // Both the stream codec and the archiver have to return the same width, format and
            // bytes for every face.
            CubeMap decoded = CubeMapCodec.Decode(new MemoryStream(CubeMapCodec.Encode(map)));
            CubeMap archived = CubeMapArchiver.Decode(CubeMapArchiver.Encode(map));
            for (int f = 0; f < CubeMap.NumOfFaces; f++)
            {
                Assert.Equal(3u, decoded.Face(f).Width);
                Assert.Equal(map.Face(f).Data, decoded.Face(f).Data);
                Assert.Equal(map.Face(f).Format, archived.Face(f).Format);
                Assert.Equal(map.Face(f).Data, archived.Face(f).Data);
            }
        }

        [Fact]
        public void ConvertFromRangeToDepth()
        {
            // Every pixel holds range 6. The centre keeps depth 6 and corner (0, 0) gets 6 / √3,
            // which fits corner pixel directions of (±1, ±1, 1) on a cube face. RGB_U8 input
            // throws.
            var range = new PixelMatrix(3, 3, Alrinor.Scanning.Measurement.Data.PixelFormat.I_F32);
            for (uint i = 0; i < 9; i++)
                BitConverter.GetBytes(6f).CopyTo(range.Data, (int)range.CalculatePixelOffsetInBytes(i % 3, i / 3));
            PixelMatrix depth = range.ConvertFromRangeToDepth();
            Assert.Equal(6f, BitConverter.ToSingle(depth.Data, (int)depth.CalculatePixelOffsetInBytes(1, 1)));
            Assert.Equal(6 / Math.Sqrt(3), BitConverter.ToSingle(depth.Data, 0), 5);
            Assert.Throws<NotSupportedException>(() =>
                new PixelMatrix(2, 2, Alrinor.Scanning.Measurement.Data.PixelFormat.RGB_U8).ConvertFromRangeToDepth());
        }

        // ---- PiCi lookup tables ----

        static byte[] LookupTable()
        {
            // Writes a lookup table file: the magic text, serial 4711 and further header values,
            // then two entries of point count and file offset, then two line blocks. Each block
            // holds the same fixed ushort value, its point count, a uint key and that many points
            // of four ushorts. The first block is 8 + 8 = 16 bytes, so the second one starts at
            // lines + 16.
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write("PXXLOOKUPTABDAT".ToCharArray());
            w.Write(4711u); w.Write(9); w.Write(2); w.Write(4); w.Write(2u); w.Write(10u);
            // lines is the offset of the first block, just past the two 8-byte entries written
            // next.
            long lines = ms.Position + 2 * 8;
            w.Write(1u); w.Write((uint)lines);
            w.Write(3u); w.Write((uint)lines + 16);
            w.Write((ushort)43947); w.Write((ushort)1); w.Write(0u);
            w.Write((ushort)0); w.Write((ushort)1); w.Write((ushort)1); w.Write((ushort)4);
            w.Write((ushort)43947); w.Write((ushort)3); w.Write(1u);
            // Points are written as (p, p, 0, 5), and the test reads them back as row 0, column p,
            // face 5.
            for (ushort p = 0; p < 3; p++) { w.Write(p); w.Write(p); w.Write((ushort)0); w.Write((ushort)5); }
            return ms.ToArray();
        }

        [Fact]
        public void PiCiLookupTable_DecodesAndChecksAFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "pici" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string file = Path.Combine(dir, PiCiLookupTableDecoderExtensions.GetLookupTableName(12.5, LookupTableTemperature.CalTemp));
                byte[] table = LookupTable();
                File.WriteAllBytes(file, table);

                // The serial number comes back from the header as text.
                Assert.Equal("4711", PiCiLookupTableDecoder.GetSerialNumber(file));
                Assert.True(PiCiLookupTableDecoder.CheckLookupTable(file));
                // The file name encodes resolution and temperature, so only the CalTemp query
                // finds it; an AnyTemp query is expected not to match either.
                Assert.True(PiCiLookupTableDecoderExtensions.IsLookupTableAvailable(dir, 12.5, LookupTableTemperature.CalTemp));
                Assert.False(PiCiLookupTableDecoderExtensions.IsLookupTableAvailable(dir, 12.5, LookupTableTemperature.HighTemp));
                Assert.False(PiCiLookupTableDecoderExtensions.IsLookupTableAvailable(dir, 12.5, LookupTableTemperature.AnyTemp));

                using (var decoder = new PiCiLookupTableDecoder(new MemoryStream(table)))
                {
                    PiCiLookupTableHeader header;
                    long[] offsets;
                    ushort[] counts;
                    // InitLookupTables returns the header and, for each line, the offset and point
                    // count written in the entries.
                    decoder.InitLookupTables(out header, out offsets, out counts);
                    Assert.Equal(2, header.Resolution);
                    Assert.Equal(new ushort[] { 1, 3 }, counts);

                    PiCiLookupPoint[] points;
                    // Decodes the three points of the second block, starting at its offset.
                    decoder.DecodePoints(offsets[1], (short)counts[1], out points);
                    Assert.Equal(new ushort[] { 0, 1, 2 }, points.Select(p => p.Row == 0 ? p.Column : (ushort)99).ToArray());
                    Assert.Equal(5, points[2].Face);

                    var byLine = new System.Collections.Generic.Dictionary<uint, PiCiLookupPoint[]>();
                    // byLine ends up keyed by the uint written after each block's count, 0 and 1,
                    // so both blocks are decoded into it.
                    decoder.InitDecodingPoints(offsets, 0);
                    decoder.DecodePoints(3, byLine, true, offsets);
                    Assert.Equal(new uint[] { 0, 1 }, byLine.Keys.OrderBy(k => k).ToArray());
                }

                // A file 4 bytes short fails the check, and a 40-byte file without the magic text
                // fails even the serial number read.
                File.WriteAllBytes(file, table.Take(table.Length - 4).ToArray());
                Assert.False(PiCiLookupTableDecoder.CheckLookupTable(file));
                File.WriteAllBytes(file, new byte[40]);
                Assert.Throws<InvalidDataException>(() => PiCiLookupTableDecoder.GetSerialNumber(file));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void PiCiLookupTableNames_BuildParseAndValidate_InAnyCulture()
        {
            // German culture uses a decimal comma, so building and parsing names must not follow
            // the thread culture. The old culture is put back in finally so that later tests on
            // this thread are unaffected.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                string name = PiCiLookupTableDecoderExtensions.GetLookupTableName(12.5, LookupTableTemperature.HighTemp);
                // For 12.5 the two-argument name fills in 512 × 512 and step x1, and for 3.125 it
                // gives 1024 × 1024 and x2. The resolution is written with "mm" in place of the
                // decimal point, so 3.125 shows as 3mm1.
                Assert.Equal("PiCiLookupTable_12mm5At10m_512x512_x1_HighTemp.bin", name);
                Assert.True(PiCiLookupTableDecoderExtensions.ValidateLookupTableName(name));
                LookupTableInfo info = PiCiLookupTableDecoderExtensions.DecodeLookupTableName(name);
                Assert.Equal(12.5, info.ScanResolution);
                Assert.Equal(512, info.CubemapResolution);
                Assert.Equal(1, info.AzimuthStep);
                Assert.Equal(LookupTableTemperature.HighTemp, info.Temperature);

                Assert.Equal("PiCiLookupTable_3mm1At10m_1024x1024_x2_LowTemp.bin",
                    PiCiLookupTableDecoderExtensions.GetLookupTableName(3.125, LookupTableTemperature.LowTemp));
                // A name that lacks the At10m, cube map and step parts fails validation.
                Assert.False(PiCiLookupTableDecoderExtensions.ValidateLookupTableName("PiCiLookupTable_12mm5_HighTemp.bin"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
