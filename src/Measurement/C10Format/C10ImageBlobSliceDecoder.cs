/*
 * Reads one binary image record from a stream and turns it into a bitmap. The record is a
 * fixed-layout header followed by pixel bytes. The header holds version text, capture time,
 * scanner serial and firmware text, two 28-float parameter blocks, probe tilt, white balance, four
 * tile sizes, dimensions, integration time, four angles and two grid indices. Decode first calls
 * FromStream, then uses J2kToBmp when all four tile sizes are nonzero and RawToBmp with Width and
 * Height otherwise. GetJPEGStream re-encodes that result as an in-memory JPEG.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Alrinor.Scanning.Measurement.C10Format
{
    public class C10ImageBlobSliceDecoder : IImageBlobSliceDecoder
    {
        /// <summary>
        /// Every read advances the caller's stream, so each FromStream call consumes the next
        /// record from the current position.
        /// </summary>
        private BinaryReader _reader;

        public string HeaderVersion { get; set; }
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Byte counts of the four tiles; their sum sets how many pixel bytes follow the header,
        /// and any zero entry sends Decode down the raw path.
        /// </summary>
        public int[] TileSizes;

        public int ScannerSerialNumber { get; set; }
        public string ScannerFWVersion { get; set; }
        public float[] KinParameters { get; set; }
        public float[] CamLensParameters { get; set; }
        public Tilt Tilt { get; set; }
        public int WhiteBalance { get; set; }

        public int Width { get; set; }
        public int Height { get; set; }
        public int IntegrationTime { get; set; }

        public int ImageIndexX { get; set; }
        public int ImageIndexY { get; set; }
        public float RawAz { get; set; }
        public float RawEl { get; set; }
        public float Az { get; set; }
        public float El { get; set; }

        public byte[] Data;

        public C10ImageBlobSliceDecoder(Stream blobSliceStream)
        {
            _reader = new BinaryReader(blobSliceStream);
        }

        public void FromStream()
        {
            // Read only to move past the leading size word.
            uint actualSize = _reader.ReadUInt32();
            // A fixed 32-byte ASCII field padded with NUL characters, which Trim strips from both
            // ends.
            string headerVersion = Encoding.ASCII.GetString(_reader.ReadBytes(32));
            HeaderVersion = headerVersion.Trim(new char[] { '\0' });

            ushort year = _reader.ReadUInt16();
            ushort month = _reader.ReadUInt16();
            // day of week
            _reader.ReadUInt16();
            ushort day = _reader.ReadUInt16();
            ushort hour = _reader.ReadUInt16();
            ushort minute = _reader.ReadUInt16();
            ushort second = _reader.ReadUInt16();
            ushort millisecond = _reader.ReadUInt16();

            // DateTime throws ArgumentOutOfRangeException on an out-of-range field, for example
            // month 0 or millisecond 1000, so a malformed header aborts the read here.
            TimeStamp = new DateTime(year, month, day, hour, minute, second, millisecond);

            ScannerSerialNumber = _reader.ReadInt32();
            string scannerFWVersion = Encoding.ASCII.GetString(_reader.ReadBytes(32));
            ScannerFWVersion = scannerFWVersion.Trim(new char[] { '\0' });

            // Each block is 28 little-endian 32-bit floats, 112 bytes in all.
            KinParameters = new float[28];
            for (int i = 0; i < 28; i++)
            {
                KinParameters[i] = _reader.ReadSingle();
            }

            CamLensParameters = new float[28];
            for (int i = 0; i < 28; i++)
            {
                CamLensParameters[i] = _reader.ReadSingle();
            }

            float azProbe = _reader.ReadSingle();
            float elProbe = _reader.ReadSingle();

            uint tiltState = _reader.ReadUInt32();
            // The tilt angles are the probe readings with their sign flipped, roll is fixed at
            // zero, and the status word is cast directly to Tilt.Statuses.
            double tiltAz = -azProbe;
            double tiltEl = -elProbe;
            double tiltRoll = 0;
            Tilt = new Tilt((Tilt.Statuses)tiltState, 0, tiltAz, tiltEl, tiltRoll);

            WhiteBalance = _reader.ReadInt32();
            // Skips two 32-bit and two 16-bit values, 12 bytes, that this decoder does not keep.
            _reader.ReadUInt32();
            _reader.ReadUInt32();
            _reader.ReadUInt16();
            _reader.ReadUInt16();

            TileSizes = new int[4];
            for (int i = 0; i < 4; i++)
            {
                TileSizes[i] = (int)_reader.ReadUInt32();
            }

            Width = _reader.ReadInt32();
            Height = _reader.ReadInt32();
            IntegrationTime = _reader.ReadInt32();

            RawAz = _reader.ReadSingle();
            RawEl = _reader.ReadSingle();
            Az = _reader.ReadSingle();
            El = _reader.ReadSingle();

            // Skips 12 bytes, then one byte before and one byte after the two grid index bytes.
            _reader.ReadUInt32();
            _reader.ReadUInt32();
            _reader.ReadUInt32();

            _reader.ReadByte();
            ImageIndexX = _reader.ReadByte();
            ImageIndexY = _reader.ReadByte();
            _reader.ReadByte();

            // Sums the tile sizes, e.g. 1000, 2000, 0 and 0 give 3000 bytes; ReadBytes returns
            // fewer bytes if the stream ends early instead of throwing.
            int imageSize = TileSizes.Sum();
            Data = _reader.ReadBytes(imageSize);
        }

        public BitmapImage Decode()
        {
            FromStream();
            BitmapImage result = null;
            // For example, tile sizes {500, 400, 0, 0} take the raw branch and are read as Width
            // by Height pixels.
            if( TileSizes.All( tileSize => tileSize!=0 ) )
            {
                result = new BitmapImage( ImageUtils.J2kToBmp( Data, TileSizes, START_COLOR.RED ) );
            }
            else
            {
                result = new BitmapImage(ImageUtils.RawToBmp(Data, Width, Height, START_COLOR.RED));
            }

            return result;
        }

        /// <summary>
        /// This format offers no sized decoding; callers use the parameterless overload.
        /// </summary>
        public byte[] Decode(int width, int height)
        {
            throw new NotSupportedException();
        }



        public Stream GetJPEGStream()
        {
            // Each call decodes a fresh record from the stream; the Bitmap is disposed after
            // saving, but the returned MemoryStream stays open and belongs to the caller.
            using ( Image image = new Bitmap( new MemoryStream( Decode().BitmapArray ) ) )
            {
                ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
                ImageCodecInfo jpegEncoder = encoders.Where( codec => codec.MimeType == "image/jpeg" ).FirstOrDefault();

                EncoderParameters parms = new EncoderParameters();
                parms.Param[0] = new EncoderParameter( System.Drawing.Imaging.Encoder.Quality, 100L );

                // Width times height is only the initial capacity, and the stream grows as needed;
                // rewinding to 0 lets the caller read the JPEG from its start.
                Stream stream = new MemoryStream( image.Width*image.Height );
                image.Save( stream, jpegEncoder, parms );
                stream.Position = 0;
                return stream;
            }
        }

        public void Dispose()
        {
            // Suppressing finalization stops the finalizer from calling Dispose again; nulling
            // _reader makes repeat calls do nothing, and disposing the reader also closes the
            // wrapped stream.
            GC.SuppressFinalize(this);
            if(_reader!=null)
            {
                _reader.Dispose();
                _reader = null;
            }
        }

        ~C10ImageBlobSliceDecoder()
        {
            Dispose();
        }
    }
}
