/*
 * Reads a binary lookup table through a single BinaryReader. The data is laid out as a fixed ASCII
 * identifier, a header, a table of scan line entries (each a point count and a file offset), and
 * then blocks of a line header followed by point records. The constructor checks the identifier,
 * stores the serial number and rewinds to position 0, so the header overload of Decode starts from
 * the file's beginning. The Decode overloads read at the current position without seeking, so
 * callers must call them in the order the data is stored. Static helpers open a file by path to
 * get its serial number or to test whether it is readable.
 */
using System.IO;
using System.Text;

namespace Alrinor.Scanning.Measurement.Decoders
{
    public class PiCiLookupTableDecoder : System.IDisposable
    {
        public PiCiLookupTableDecoder(System.IO.Stream stream)
        {
            this.reader = new BinaryReader(stream);

            // ReadBytes returns fewer bytes on a short stream, so a truncated file fails this
            // comparison instead of throwing EndOfStreamException.
            byte[] headerIdentifier = this.reader.ReadBytes("PXXLOOKUPTABDAT".Length);
            if (new ASCIIEncoding().GetString(headerIdentifier) != "PXXLOOKUPTABDAT")
            {
                throw new InvalidDataException("LookupTableHeaderDecoder: Wrong file type.");
            }
            // The serial number directly follows the identifier, so SerialNr is available without
            // decoding the full header.
            this.serialNr = this.reader.ReadUInt32();

            // restore stream pointer
            this.reader.BaseStream.Seek(0, SeekOrigin.Begin);
        }

        public string SerialNr
        {
            // The serial number is returned as its decimal text form.
            get { return this.serialNr.ToString(); }
        }

        public System.IO.Stream BaseStream
        {
            get { return this.reader.BaseStream; }
        }

        public void Dispose()
        {
            this.reader.Dispose();
        }

        /// <summary>
        /// The stream must be at the identifier, as it is after construction. Throws
        /// InvalidDataException for a wrong identifier, a version other than 9, a resolution above
        /// 4096, or too many points.
        /// </summary>
        public void Decode(out PiCiLookupTableHeader header)
        {
            header = new PiCiLookupTableHeader();
            byte[] headerIdentifier = this.reader.ReadBytes("PXXLOOKUPTABDAT".Length);
            if (new ASCIIEncoding().GetString(headerIdentifier) != "PXXLOOKUPTABDAT")
            {
                throw new InvalidDataException("LookupTableHeaderDecoder: Wrong file type.");
            }
            header.SerialNr = this.reader.ReadUInt32();
            header.Version = this.reader.ReadInt32();
            header.Resolution = this.reader.ReadInt32();
            header.TotalNumberOfPoints = this.reader.ReadInt32();
            header.NumberOfScanLines = this.reader.ReadUInt32();
            header.NumberOfPointsPerHalfCircle = this.reader.ReadUInt32();

            /* check file validity */
            if (header.Version != 9)
            {
                throw new InvalidDataException("LookupTableHeaderDecoder: Unknown version.");
            }
            if (header.Resolution > 4096)
            {
                throw new InvalidDataException("LookupTableHeaderDecoder: Invalid cube resolution.");
            }
            // For example, a resolution of 1024 allows at most 1024*1024*6*2 = 12,582,912 points.
            // Even at the 4096 cap, the product 201,326,592 still fits in an int.
            if (header.TotalNumberOfPoints > header.Resolution * header.Resolution * 6 * 2)
            {
                throw new InvalidDataException("LookupTableHeaderDecoder: Number of points invalid.");
            }
        }

        /// <summary>
        /// Each point is four UInt16 values, 8 bytes in all. Running out of data throws
        /// EndOfStreamException.
        /// </summary>
        public void Decode(out PiCiLookupPoint point)
        {
            point.PointIndex = this.reader.ReadUInt16();
            point.Column = this.reader.ReadUInt16();
            point.Row = this.reader.ReadUInt16();
            point.Face = this.reader.ReadUInt16();
        }

        /// <summary>
        /// The header is followed by NumberOfScanLines of these entries. FileOffset is an absolute
        /// stream position that CheckLookupTable seeks to.
        /// </summary>
        public void Decode(out PiCiLookupScanLine scanLine)
        {
            scanLine.NumberOfPoints = this.reader.ReadUInt32();
            scanLine.FileOffset = this.reader.ReadUInt32();
        }

        public void Decode(out PiCiLookupScanLineHeader scanLineHeader)
        {
            scanLineHeader.Magic = this.reader.ReadUInt16();
            if (scanLineHeader.Magic != 43947)
            {
                throw new InvalidDataException("LookupScanLineHeaderDecoder: Wrong type.");
            }
            scanLineHeader.NumberOfPoints = this.reader.ReadUInt16();
            scanLineHeader.LineIndex = this.reader.ReadUInt32();
        }

        /// <summary>
        /// Reads Length, so the stream must support seeking.
        /// </summary>
        public bool EndOfStream()
        {
            System.IO.Stream stream = this.reader.BaseStream;
            return (stream.Position >= stream.Length);
        }

        /// <summary>
        /// Only the constructor runs, so just the identifier and the serial number are read.
        /// </summary>
        public static string GetSerialNumber(string localFilePath)
        {
            using (System.IO.FileStream stream = System.IO.File.Open(localFilePath, FileMode.Open, FileAccess.Read))
            {
                using (PiCiLookupTableDecoder decoder = new PiCiLookupTableDecoder(stream))
                {
                    return decoder.SerialNr;
                }
            }
        }

        /// <summary>
        /// Reads the header and all ScanLines of the LookupTable and checks its readability.
        /// </summary>
        /// <returns>true if the headers are readable and the points-arrays are of correct size.</returns>
        public static bool CheckLookupTable(string localFilePath)
        {
            // Only InvalidDataException and EndOfStreamException become false. Other failures,
            // such as a missing file, propagate to the caller.
            try
            {
                using (System.IO.FileStream stream = new System.IO.FileStream(localFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    var decoder = new PiCiLookupTableDecoder(stream);
                    PiCiLookupTableHeader pxxLookupTableHeader;
                    decoder.Decode(out pxxLookupTableHeader);

                    // Jump to the last line
                    PiCiLookupScanLine scanLine = new PiCiLookupScanLine();
                    // Reading every entry leaves scanLine holding the last one. With zero scan
                    // lines it keeps its default values, including an offset of 0.
                    for (int i = 0; i < pxxLookupTableHeader.NumberOfScanLines; ++i)
                    {
                        decoder.Decode(out scanLine);
                    }

                    // Check the last line
                    stream.Seek((long)scanLine.FileOffset, SeekOrigin.Begin);
                    PiCiLookupScanLineHeader scanLineHeader;
                    decoder.Decode(out scanLineHeader);

                    // Check the validity of the scanline point data
                    if (scanLineHeader.Magic == 43947)
                    {
                        // Reading every point confirms that the whole point block is present. A
                        // short file throws EndOfStreamException, which is reported as false.
                        for (int i = 0; i < scanLineHeader.NumberOfPoints; ++i)
                        {
                            PiCiLookupPoint scanLinePoint;
                            decoder.Decode(out scanLinePoint);
                        }
                        return true;
                    }
                }
            }
            catch (System.IO.InvalidDataException)
            { return false; }
            catch (System.IO.EndOfStreamException)
            { return false; }

            return false;
        }

        /// <summary>
        /// Only the constructor sets this field. Decode(out header) stores the serial number it
        /// reads into the header instead.
        /// </summary>
        uint serialNr;
        /// <summary>
        /// Disposing this reader also closes the stream passed to the constructor.
        /// </summary>
        readonly BinaryReader reader;
    }
}
