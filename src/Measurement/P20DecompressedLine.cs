/*
 * Holds one scanner line as parallel per-point arrays, filled from a compressed record in two
 * steps. ReadLine copies the record from a stream into a pinned byte buffer. The record is either
 * a plain length-prefixed line or, after SyncMagic, a header guarded by CRC8 and CRC32 checks.
 * DecodeLine then reads a version word from that buffer, picks a matching IP20LineDecoder, and
 * lets it fill the header fields and the point arrays. LineSpatialIndex doubles as the decoded
 * flag: ReadLine resets it to InvalidLineIndex and header decoding sets it. Dispose and the
 * finalizer release the pinned buffer.
 */
namespace Alrinor.Scanning.Measurement {
    using Alrinor.Scanning.Mathematics;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Represents a scanner line with P20 specific properties
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "controlflow", Exclude = true)]
    internal class P20DecompressedLine : IP20DecompressedLine {
        /// <summary>
        /// Three parallel arrays indexed 0, 1 and 2, exposed as Az, El and Range. They are null
        /// until AllocatePointMemory runs, and they can be longer than NumPointInLine after a
        /// shorter line is decoded into reused memory.
        /// </summary>
        public float[][] Coordinates {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set;
        }
        /// <summary>
        /// One entry per point, also used as the validity channel: values at or above
        /// MinimumValidIntensity count as valid points, and the negative constants mark invalid or
        /// dummy points.
        /// </summary>
        public float[] Intensity {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Defaults to false. When set, DecodeLine throws NotImplementedException for any decoder
        /// whose ApiBit is false, and does so before the body is decoded.
        /// </summary>
        internal bool CheckApiBit {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Alias of LineSpatialIndex, so it also reads InvalidLineIndex while the current record is
        /// still undecoded.
        /// </summary>
        public int LineIndex {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return LineSpatialIndex;
            }
        }

        /// <summary>
        /// Kept as a field rather than an auto-property because DecodeLineHeader writes it as an
        /// out argument, and C# cannot pass a property by out. The same holds for
        /// _lineSpatialIndex, the tilt and temperature fields and the time stamp fields.
        /// </summary>
        public Face lineFace;
        private int _lineSpatialIndex;

        public Face LineFace {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return lineFace; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { lineFace = value; }
        }
        /// <summary>
        /// False only when both inclinations are exactly 0.0. For example, 0 and 0 gives false,
        /// while 0.1 and 0 gives true. A fresh line therefore reports no valid tilt until a header
        /// sets one of them.
        /// </summary>
        public bool TiltValid {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return !(0.0 == inclLenOri0 && 0.0 == inclCroOri0);
            }
        }

        #region Constructors
        /// <summary>
        /// Leaves the counts at zero and allocates no arrays, so Coordinates and the flag arrays
        /// stay null until DecodeLine finds Coordinates null and allocates them.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal P20DecompressedLine() {
            LineSpatialIndex = InvalidLineIndex;
            this.LineFace = Face.I;
            this.NumElevations = 0;
            this.NumReturns = 0;
        }
        /// <summary>
        /// Allocates every per-point array at once. For example, 3 elevations and 2 returns give 6
        /// entries in each array.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal P20DecompressedLine(int numberOfElevations, int numberOfReturns) {
            LineSpatialIndex = InvalidLineIndex;
            this.LineFace = Face.I;
            this.NumElevations = numberOfElevations;
            this.NumReturns = numberOfReturns;
            AllocatePointMemory();
        }
        /// <summary>
        /// Copies the header values and the array references, so the copy and the source share the
        /// same point and flag arrays and the same PPS list. Changes made through either object
        /// show up in both. The decoder, the compressed buffer, CheckApiBit and FaceIndex are not
        /// carried over. A copy whose LineSpatialIndex is still InvalidLineIndex therefore throws
        /// InvalidDataException from DecodeLine for lack of a buffer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal P20DecompressedLine(P20DecompressedLine other) {
            LineTimeIndex = other.LineTimeIndex;
            LineSpatialIndex = other.LineSpatialIndex;
            LineFace = other.LineFace;
            NumElevations = other.NumElevations;
            NumReturns = other.NumReturns;
            InclLenOri0 = other.InclLenOri0;
            InclCroOri0 = other.InclCroOri0;
            Temperature = other.Temperature;
            _firstPointTimeStamp = other.FirstPointTimeStamp;
            _lastPointTimeStamp = other.LastPointTimeStamp;
            ppsOutTimeStamp = other.PpsOutTimeStamp;
            ppsInTimeStamps = other.PpsInTimeStamps;

            // A new outer array, but its three inner arrays are the source's own arrays.
            Coordinates = new float[3][];
            Coordinates[0] = other.Coordinates[0];
            Coordinates[1] = other.Coordinates[1];
            Coordinates[2] = other.Coordinates[2];
            Intensity = other.Intensity;

            ADCOverflow = other.ADCOverflow;
            CorrelationBoundariesReached = other.CorrelationBoundariesReached;
            ArtifactDistanceOrMixedPixel = other.ArtifactDistanceOrMixedPixel;
            ArtifactSNR = other.ArtifactSNR;
            SNRDomain = other.SNRDomain;
            Ambiguity = other.Ambiguity;
            MixedPixelFilterResult = other.MixedPixelFilterResult;
        }
        /// <summary>
        /// Sizes all arrays from the current NumElevations and NumReturns, so both counts must be
        /// set first. Existing arrays are replaced, not resized, so their old contents are dropped.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AllocatePointMemory() {
            Coordinates = new float[3][];
            for (int i = 0; i < Coordinates.Length; i++) {
                Coordinates[i] = new float[NumPointInLine];
            }
            Intensity = new float[NumPointInLine];

            ADCOverflow = new bool[NumPointInLine];
            CorrelationBoundariesReached = new bool[NumPointInLine];
            ArtifactDistanceOrMixedPixel = new bool[NumPointInLine];
            ArtifactSNR = new bool[NumPointInLine];
            SNRDomain = new int[NumPointInLine];
            Ambiguity = new bool[NumPointInLine];
            MixedPixelFilterResult = new bool[NumPointInLine];
        }
        #endregion

        #region IDecompressedLine Members
        /// <summary>
        /// Despite the copy, the result shares all point data with this line; see the copy
        /// constructor.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual IDecompressedLine ShallowCopy() {
            return new P20DecompressedLine(this);
        }

        /// <summary>
        /// Az, El and Range are views onto Coordinates slots 0, 1 and 2. Assigning one of them
        /// replaces that slot's array.
        /// </summary>
        public float[] Az {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return Coordinates[0]; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { Coordinates[0] = value; }
        }

        public float[] El {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return Coordinates[1]; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { Coordinates[1] = value; }
        }

        public float[] Range {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return Coordinates[2]; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { Coordinates[2] = value; }
        }

        public bool[] ADCOverflow {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set;
        }

        public bool[] CorrelationBoundariesReached {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set;
        }

        public bool[] ArtifactDistanceOrMixedPixel {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set;
        }

        public bool[] ArtifactSNR {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set;
        }

        public int[] SNRDomain {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set;
        }

        public bool[] Ambiguity {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set;
        }

        public bool[] MixedPixelFilterResult {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// Derived, never stored. For example, 100 elevations with 2 returns gives 200 points.
        /// Every per-point loop in this class stops here instead of at the array length.
        /// </summary>
        public int NumPointInLine {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return NumElevations * NumReturns;
            }
        }

        public int NumElevations {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set;
        }

        public int NumReturns {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Also the decoded marker: InvalidLineIndex means the buffered record has not been decoded
        /// yet.
        /// </summary>
        public int LineSpatialIndex {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return _lineSpatialIndex; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { _lineSpatialIndex = value; }
        }

        public int LineTimeIndex {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set;
        }

        public float InclLenOri0 {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return inclLenOri0; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { inclLenOri0 = value; }
        }

        public float InclCroOri0 {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return inclCroOri0; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { inclCroOri0 = value; }
        }

        public float Temperature {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return temperature; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { temperature = value; }
        }

        /// <summary>
        /// All three start at 0.0, which is also the state that makes TiltValid false.
        /// </summary>
        private float inclLenOri0 = 0.0f, inclCroOri0 = 0.0f, temperature = 0.0f;

        public ulong FirstPointTimeStamp {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return _firstPointTimeStamp; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { _firstPointTimeStamp = value; }
        }
        public ulong LastPointTimeStamp {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return _lastPointTimeStamp; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { _lastPointTimeStamp = value; }
        }

        /// <summary>
        /// Read-only here and set only through DecodeLineHeader or the copy constructor. It stays
        /// at its default until a line has been decoded.
        /// </summary>
        public P20PPSTimeStamp PpsOutTimeStamp {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return ppsOutTimeStamp; }
        }
        public List<P20PPSTimeStamp> PpsInTimeStamps {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return ppsInTimeStamps; }
        }
        /// <summary>
        /// Backing fields for the point time stamps, written directly by DecodeLineHeader.
        /// </summary>
        private ulong _firstPointTimeStamp, _lastPointTimeStamp;

        /// <summary>
        /// Decodes the buffered line lazily on first use, using the default of calculating
        /// statistics. It then reports whether the point's intensity is at or above 0. Invalid (-1)
        /// and dummy (-5) markers return false, while an intensity of exactly 0 returns true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual bool DecodePoint(int resultPointIndex) {
            if (InvalidLineIndex == LineSpatialIndex) {
                DecodeLine();
            }
            return (Intensity[resultPointIndex] >= MinimumValidIntensity);
        }

        /// <summary>
        /// Null until the first DecodeLine has created a decoder. After a version change it
        /// reflects the newly created decoder, not the earlier one.
        /// </summary>
        public P20LineDecoderStatistics DecoderStatistics {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                if (null != decoder) {
                    return decoder.Statistics;
                } else {
                    return null;
                }
            }
        }
        #endregion

        #region P20Specific
        /// <summary>
        /// Sentinel for LineSpatialIndex that means "not decoded", set by the constructors,
        /// InvalidateLineMetadata and ReadLine.
        /// </summary>
        public const int InvalidLineIndex = -1;
        public const float MinimumValidIntensity = 0.0f;
        /// <summary>
        /// Both marker values lie below MinimumValidIntensity, so DecodePoint treats points
        /// carrying either of them as invalid.
        /// </summary>
        public const float InvalidIntensity = -1.0f;
        public const float DummyLineIntensity = -5.0f;
        /// <summary>
        /// When the first 32-bit word of a record equals this value, ReadLine treats the record as
        /// protected instead of reading the word as a length.
        /// </summary>
        public const uint SyncMagic = 0xFEDCBA98;
        private P20PPSTimeStamp ppsOutTimeStamp;
        private List<P20PPSTimeStamp> ppsInTimeStamps;

        /// <summary>
        /// Reused across lines for as long as the version word stays the same, and replaced when it
        /// changes.
        /// </summary>
        private IP20LineDecoder decoder;

        /// <summary>
        /// Grows as needed and never shrinks. It holds the record's content from offset 0, starting
        /// with the version word.
        /// </summary>
        private PinnedBuffer<byte> _compressedLineBuffer;

        /// <summary>
        /// Number of valid content bytes in _compressedLineBuffer for the current record, excluding
        /// the length prefix or protection header.
        /// </summary>
        private int _lineLengthInBytes;

        /// <summary>
        /// Resets the counts and the decoded marker but keeps the arrays. With NumPointInLine at 0,
        /// the marking methods then touch nothing, IsDummy returns true, and the next DecodeLine
        /// decodes the buffer again.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void InvalidateLineMetadata() {
            this.NumElevations = 0;
            this.NumReturns = 0;
            this.LineSpatialIndex = P20DecompressedLine.InvalidLineIndex;
        }

        /// <summary>
        /// Writes DummyLineIntensity into the first NumPointInLine entries only. Any entries beyond
        /// that in a larger reused array keep their old values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void MarkAllPointsDummy() {
            int numPoints = NumPointInLine;
            for (int i = 0; i < numPoints; i++) {
                Intensity[i] = P20DecompressedLine.DummyLineIntensity;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsDummy() {
            // Compares with a tolerance of 0.001 instead of exact float equality. Because All is
            // true on an empty sequence, a line with zero points counts as dummy.
            return Intensity.Take(NumPointInLine).All(x => Math.Abs(x - P20DecompressedLine.DummyLineIntensity) < 0.001);
        }

        /// <summary>
        /// Same bounds as MarkAllPointsDummy, but writes InvalidIntensity.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void MarkAllPointsInvalid() {
            int numPoints = NumPointInLine;
            for (int i = 0; i < numPoints; i++) {
                Intensity[i] = P20DecompressedLine.InvalidIntensity;
            }
        }

        /// <summary>Index of the face the line belongs to, counted from 0.</summary>
        public int FaceIndex { get; set; }

        /// <summary>Marks the points with an ADC overflow (saturated) invalid.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FilterMarkSaturatedPoints() {
            MarkPointsInvalid(ADCOverflow);
        }

        /// <summary>Marks the points with a WFD flag (carried in ArtifactSNR on P20 lines) invalid.</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FilterMarkWfdFlaggedPoints() {
            MarkPointsInvalid(ArtifactSNR);
        }

        /// <summary>
        /// Passes every index whose flag is set to RemovePointAtIndex. The flag array must hold at
        /// least NumPointInLine entries.
        /// </summary>
        private void MarkPointsInvalid(bool[] flags) {
            for (int i = 0; i < NumPointInLine; i++) {
                if (flags[i]) { this.RemovePointAtIndex(i); }
            }
        }

        /// <summary>
        /// Turns the buffered record into header values and point arrays. Call order: ReadLine
        /// first, then DecodeLine, which does nothing if LineSpatialIndex is already valid. The
        /// calculateStatistics flag is passed straight to the decoder's body decoding.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void DecodeLine(bool calculateStatistics = true) {
            if (InvalidLineIndex != LineSpatialIndex) { // line is already decoded
                return;
            }
            // The record must hold at least the 4-byte version word and must fit inside the
            // buffer. A null buffer, for example after Dispose or in a copy, also lands here.
            if (null == _compressedLineBuffer || _lineLengthInBytes < sizeof(uint) || _lineLengthInBytes > _compressedLineBuffer.LengthInBytes) {
                throw new InvalidDataException("could not read a full line");
            }
            IntPtr receptor = _compressedLineBuffer.PointerToMemory;
            IntPtr endOfLine = receptor + _lineLengthInBytes;
            unsafe {
                // Reads the version in machine byte order straight from the pinned memory. The
                // cursor then moves past it, so the header decoder starts at the next byte.
                uint version = *(uint*)receptor.ToPointer();
                receptor = receptor + sizeof(uint);
                // A decoder is created only when none exists yet or the version differs. An
                // unknown version throws before the current decoder is replaced. A new decoder is
                // built through its parameterless constructor.
                if (null == decoder || version != decoder.Version) {
                    if (!P20LineDecoderVersion.DecoderTypesByVersionNumber.ContainsKey(version)) {
                        throw new System.NotImplementedException("Invalid version");
                    }
                    Type newDecoderType = P20LineDecoderVersion.DecoderTypesByVersionNumber[version];
                    System.Reflection.ConstructorInfo newDecoderTypeConstructor = newDecoderType.GetConstructor(Type.EmptyTypes);
                    decoder = (IP20LineDecoder)newDecoderTypeConstructor.Invoke(null);
                }
                // The header may leave these counts and the time index unset. In that case the
                // values from the previous line stay in force.
                int? newNumElevations, newNumReturns, newTimeStamp;
                receptor = decoder.DecodeLineHeader(receptor,
                    out newNumElevations, out newNumReturns, out newTimeStamp,
                    out this._lineSpatialIndex, out this.lineFace,
                    out this.inclLenOri0, out this.inclCroOri0, out this.temperature,
                    out _firstPointTimeStamp, out _lastPointTimeStamp, out ppsOutTimeStamp, out ppsInTimeStamps);
                if (newTimeStamp.HasValue) {
                    LineTimeIndex = newTimeStamp.Value;
                }
                // The counts are only updated when both arrive together, which keeps
                // NumPointInLine consistent with a single header.
                if (newNumElevations.HasValue && newNumReturns.HasValue) {
                    NumElevations = newNumElevations.Value;
                    NumReturns = newNumReturns.Value;
                }
                // Reallocates only when the arrays are missing or too short. For example, after a
                // line of 200 points, a line of 100 points reuses the 200-entry arrays, and only
                // the first 100 entries are meaningful.
                if (null == Coordinates || Coordinates[0].Length < NumPointInLine) {
                    AllocatePointMemory();
                }
                // Checked after the header, so a refused line has already overwritten the header
                // fields and LineSpatialIndex.
                if (CheckApiBit && !decoder.ApiBit) {
                    throw new System.NotImplementedException("No API license");
                }
                // The decoder gets endOfLine so it can bound its reads to the bytes that ReadLine
                // actually stored.
                receptor = decoder.DecodeLineBody(receptor, endOfLine, lineFace, NumPointInLine,
                    Az, El, Range, Intensity, ADCOverflow, CorrelationBoundariesReached,
                    ArtifactDistanceOrMixedPixel, ArtifactSNR, SNRDomain, Ambiguity, calculateStatistics);
            }
        }

        /// <summary>
        /// Loads the next record into the buffer and marks the line undecoded. Nothing is decoded
        /// here, and the point arrays keep the previous line's values until DecodeLine runs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual void ReadLine(Stream lineStream) {
            LineSpatialIndex = P20DecompressedLine.InvalidLineIndex;
            if (null == _compressedLineBuffer) {
                // 64 bytes is enough for the fixed-size header reads, and ReadLineContent enlarges
                // the buffer for the content.
                _compressedLineBuffer = new PinnedBuffer<byte>(64);
            }
            // A single Read call must deliver all four bytes. A shorter return throws instead of
            // retrying.
            if (4 > lineStream.Read(_compressedLineBuffer.Buffer, 0, 4)) {
                throw new InvalidDataException("could not read a full line");
            }
            uint lineLength = BitConverter.ToUInt32(_compressedLineBuffer.Buffer, 0);
            // In the plain form, the length word counts itself. For example, a word of 100 leads
            // to reading 96 content bytes. A word below 4 becomes negative and is rejected by
            // ReadLineContent. Both paths store the content at offset 0, overwriting the word just
            // read.
            _lineLengthInBytes = (SyncMagic == lineLength) ? ReadLineWithProtectionHeader(lineStream) : ReadLineContent(lineStream, (int)lineLength - 4);
        }

        /// <summary>
        /// Reads the layout that follows SyncMagic: a 32-bit content length, a CRC8 over those 4
        /// length bytes, a 32-bit CRC32 of the content, and then the content itself. Unlike the
        /// plain form, this length excludes the header.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int ReadLineWithProtectionHeader(Stream lineStream) {
            if (4 > lineStream.Read(_compressedLineBuffer.Buffer, 0, 4)) {
                throw new InvalidDataException("could not read a full line");
            }
            int length = BitConverter.ToInt32(_compressedLineBuffer.Buffer, 0);
            // Must be computed now, because the next read reuses offset 0 of the buffer and
            // overwrites the length bytes.
            byte calculatedHeaderChecksum = CRCCalculator.Crc8(_compressedLineBuffer.Buffer, 0, 4);

            if (1 > lineStream.Read(_compressedLineBuffer.Buffer, 0, 1)) {
                throw new InvalidDataException("could not read a full line");
            }
            byte readHeaderChecksum = _compressedLineBuffer.Buffer[0];
            if (calculatedHeaderChecksum != readHeaderChecksum) {
                throw new InvalidDataException("Corrupted line data");
            }

            // The stored data checksum is read before the content, since the content read will
            // overwrite offset 0.
            if (4 > lineStream.Read(_compressedLineBuffer.Buffer, 0, 4)) {
                throw new InvalidDataException("could not read a full line");
            }
            uint readDataChecksum = BitConverter.ToUInt32(_compressedLineBuffer.Buffer, 0);

            // The CRC32 covers exactly the bytes just read into offset 0, the same range that
            // DecodeLine later parses.
            int lengthOfData = ReadLineContent(lineStream, length);
            uint calculatedDataChecksum = CRCCalculator.Crc32(_compressedLineBuffer.Buffer, 0, lengthOfData);
            if (readDataChecksum != calculatedDataChecksum) {
                throw new InvalidDataException("Corrupted line data");
            }
            return lengthOfData;
        }

        /// <summary>
        /// Reads exactly length bytes into offset 0 and returns that count. A length of 0 returns 0
        /// at once, which DecodeLine then rejects as too short to hold a version word.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int ReadLineContent(Stream lineStream, Int32 length) {
            if (length < 0) {
                throw new InvalidDataException("Corrupted line data");
            }
            // Replaces the pinned buffer with one of exactly the requested size. No earlier
            // content needs to survive, because the read starts at offset 0.
            if (_compressedLineBuffer.LengthInBytes < length) {
                _compressedLineBuffer.Dispose();
                _compressedLineBuffer = new PinnedBuffer<byte>(length);
            }
            int bytesReadSoFar = 0;
            // Stream.Read may return fewer bytes than requested, so the loop keeps reading. A
            // return of 0 means the stream ended mid-record.
            while (bytesReadSoFar != length) {
                int bytesReadInLastIteration = lineStream.Read(_compressedLineBuffer.Buffer, bytesReadSoFar, length - bytesReadSoFar);
                if (0 == bytesReadInLastIteration) {
                    throw new InvalidDataException("could not read a full line");
                }
                bytesReadSoFar += bytesReadInLastIteration;
            }
            return bytesReadSoFar;
        }

        /// <summary>
        /// Releases the pinned buffer and leaves the managed arrays alone, so decoded data stays
        /// readable. Afterwards DecodeLine throws because the buffer is null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose() {
            // The lock and the disposed flag let repeated or concurrent calls, including the one
            // from the finalizer, release the buffer only once.
            lock (this) {
                GC.SuppressFinalize(this);
                if (!disposed) {
                    if (null != _compressedLineBuffer) {
                        _compressedLineBuffer.Dispose();
                        _compressedLineBuffer = null;
                    }
                    disposed = true;
                }
            }
        }

        /// <summary>
        /// Covers lines that are never disposed explicitly, so the pinned memory is still freed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        ~P20DecompressedLine() {
            Dispose();
        }

        /// <summary>
        /// Set once by Dispose and never cleared.
        /// </summary>
        private bool disposed = false;
        #endregion
    }
}
