/*
 * Maps a scan resolution, given in millimetres at ten metres, to lookup-table parameters and file
 * names, and reads those tables through a PiCiLookupTableDecoder. GetLwpoResolution and GetAzStep
 * turn a resolution into a cube-map size and an azimuth step. GetLookupTableName builds the file
 * name from them, and IsLookupTableAvailable looks for that file on disk. InitLookupTables fills
 * two arrays indexed by time index, one with scan-line offsets and one with point counts.
 * InitDecodingPoints and both DecodePoints overloads then use those offsets to seek and read scan
 * lines of points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Alrinor.Scanning.Data;

namespace Alrinor.Scanning.Measurement.Decoders
{
    public static class PiCiLookupTableDecoderExtensions
    {
        public const double TurretBlindSpotInDeg = 70.0;
        public const double ScanWindowDeltaElevationInDeg = 145.0;

        /// <summary>
        ///     Checks whether the required lookup table for the scanning resolution and temperature is available in the
        ///     lookupTableDirectory
        /// </summary>
        /// <param name="lookupTableDirectory">Directory where the lookup tables are located</param>
        /// <param name="scanResolutionAtTenMeterInMillimeter"></param>
        /// <param name="temperatureRange"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsLookupTableAvailable(string lookupTableDirectory, double scanResolutionAtTenMeterInMillimeter,
            LookupTableTemperature temperatureRange)
        {
            // An unsupported resolution gives 0 for both values, so the name then contains
            // _0x0_x0_.
            int lwpoResolution = GetLwpoResolution(scanResolutionAtTenMeterInMillimeter);
            int azStep = GetAzStep(scanResolutionAtTenMeterInMillimeter);
            string tableName = GetLookupTableName(scanResolutionAtTenMeterInMillimeter, lwpoResolution, azStep,
                temperatureRange);

            switch (temperatureRange)
            {
                case LookupTableTemperature.LowTemp:
                case LookupTableTemperature.CalTemp:
                case LookupTableTemperature.HighTemp:
                    return File.Exists(Path.Combine(lookupTableDirectory, tableName));
                // Here the name holds a "*" wildcard. The number of matching files must equal the
                // number of LookupTableTemperature names less one.
                case LookupTableTemperature.AnyTemp:
                    return Directory.EnumerateFiles(lookupTableDirectory, tableName).Count() ==
                        Enum.GetNames(typeof(LookupTableTemperature)).Length - 1;
                default:
                    throw new ArgumentOutOfRangeException("temperatureRange", temperatureRange, null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetLookupTableName(double scanResolutionAtTenMeterInMillimeter, LookupTableTemperature temperatureRange)
        {
            int lwpoResolution = GetLwpoResolution(scanResolutionAtTenMeterInMillimeter);
            int azStep = GetAzStep(scanResolutionAtTenMeterInMillimeter);
            return GetLookupTableName(scanResolutionAtTenMeterInMillimeter, lwpoResolution, azStep, temperatureRange);
        }

        //Filename format PiCiLookupTable_{SCANRESOLUTION}At10m_{LWPORESOLUTION}x{LWPORESOLUTION}_x{AZSTEP}_{TEMP}.bin
        //PiCiLookupTable_50mmAt10m_128x128_x1_LowTemp.bin
        //PiCiLookupTable_25mmAt10m_256x256_x1_CalTemp.bin
        //PiCiLookupTable_12.5mmAt10m_512x512_x1_HighTemp.bin
        //PiCiLookupTable_6.25mmAt10m_1024x1024_x1_HighTemp.bin
        //PiCiLookupTable_3.125mmAt10m_1024x1024_x2_HighTemp.bin
        //PiCiLookupTable_1.56mmAt10m_1024x1024_x4_HighTemp.bin
        //PiCiLookupTable_0.78mmAt10m_1024x1024_x4_HighTemp.bin
        private const string regexCheckLookupTableName =
            @"\bPiCiLookupTable_(?<mmRes>\d+)mm(?<fracRes>\d*)At10m_(?<lwpoRes>\d+)x(?<lwpoRes>\d+)_x(?<azStep>\d+)_(?<temp>\w+).bin";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ValidateLookupTableName(string filename)
        {
            // The pattern wants the resolution as whole digits, then "mm", then optional fraction
            // digits, as in 12mm5. It is anchored only by \b, so a full path containing such a
            // name also matches.
            var regex = new Regex(regexCheckLookupTableName);
            return regex.IsMatch(filename);
        }

        //Filename format PiCiLookupTable_{SCANRESOLUTION}At10m_{LWPORESOLUTION}x{LWPORESOLUTION}_x{AZSTEP}_{TEMP}.bin
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static LookupTableInfo DecodeLookupTableName(string filename)
        {
            var regex = new Regex(regexCheckLookupTableName);
            // A name that doesn't match leaves every group empty, and the parses below then throw,
            // so validate the name first.
            var match = regex.Match(filename);
            GroupCollection groups = match.Groups;
            // The whole and fractional digits are glued back with a dot, so "12mm5" reads as 12.5
            // and "3mm1" as 3.1. An empty fraction gives "50." which still parses, whatever the
            // current culture's decimal separator.
            double scanRes = double.Parse(String.Format("{0}.{1}", groups["mmRes"].Value, groups["fracRes"].Value), System.Globalization.CultureInfo.InvariantCulture);
            // lwpoRes is captured twice. A .NET group's Value is its last capture, so the second
            // number is used.
            var lwpoRes = int.Parse(groups["lwpoRes"].Value);
            var azStep = int.Parse(groups["azStep"].Value);
            // Enum.Parse is case-sensitive here and throws if the text names no
            // LookupTableTemperature member.
            var temp = (LookupTableTemperature)Enum.Parse(typeof(LookupTableTemperature), groups["temp"].Value);

            return new LookupTableInfo
            {
                ScanResolution = scanRes,
                CubemapResolution = lwpoRes,
                AzimuthStep = azStep,
                Temperature = temp
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetLookupTableName(double scanResolutionAtTenMeterInMillimeter, int lwpoResolution,
            int azStep,
            LookupTableTemperature temperatureRange)
        {
            // The fraction keeps one digit, rounded half away from zero. For example, 12.5 gives
            // 12 and "5" (12mm5), 3.125 gives 3 and "1", 6.25 gives 6 and "3", and 50 gives an
            // empty fraction (50mm).
            var scanResolutionAtTenMeterFull = (int)Math.Floor(scanResolutionAtTenMeterInMillimeter);
            var scanResolutionAtTenMeterFractional =
                (int)Math.Round(scanResolutionAtTenMeterInMillimeter % 1 * 10, MidpointRounding.AwayFromZero);
            string scanResolutionAtTenMeterFractionalString = scanResolutionAtTenMeterFractional > 0
                ? scanResolutionAtTenMeterFractional.ToString()
                : "";
            // AnyTemp writes "*" so the name works as a search pattern in IsLookupTableAvailable.
            string temperatureRangeString = temperatureRange == LookupTableTemperature.AnyTemp
                ? "*"
                : temperatureRange.ToString();

            return string.Format(
                "PiCiLookupTable_{0}mm{1}At10m_{2}x{2}_x{3}_{4}.bin",
                scanResolutionAtTenMeterFull, scanResolutionAtTenMeterFractionalString, lwpoResolution, azStep,
                temperatureRangeString);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double[] GetSupportedResolutionsAtTenMeterInMillimeter()
        {
            return new[] { 50.0, 25.0, 12.5, 6.25, 3.125, 1.56, 0.78 };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetLwpoResolution(double scanResolutionAtTenMeterInMillimeter)
        {
            // Each supported value matches within 0.1 mm, so 1.5 counts as 1.56, and anything
            // else, such as 40, returns 0. The size stops growing at 1024 from 6.25 mm down.
            if (Math.Abs(scanResolutionAtTenMeterInMillimeter - 50.0) < 0.1)
                return 128;
            if (Math.Abs(scanResolutionAtTenMeterInMillimeter - 25.0) < 0.1)
                return 256;
            if (Math.Abs(scanResolutionAtTenMeterInMillimeter - 12.5) < 0.1)
                return 512;
            if (Math.Abs(scanResolutionAtTenMeterInMillimeter - 6.25) < 0.1)
                return 1024;
            if (Math.Abs(scanResolutionAtTenMeterInMillimeter - 3.125) < 0.1)
                return 1024;
            if (Math.Abs(scanResolutionAtTenMeterInMillimeter - 1.56) < 0.1)
                return 1024;
            if (Math.Abs(scanResolutionAtTenMeterInMillimeter - 0.78) < 0.1)
                return 1024;
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetAzStep(double scanResolutionAtTenMeterInMillimeter)
        {
            // Uses the same tolerance as GetLwpoResolution. The step is 1 down to 6.25 mm, 2 at
            // 3.125 mm, and 4 at 1.56 and 0.78 mm.
            if (Math.Abs(scanResolutionAtTenMeterInMillimeter - 50.0) < 0.1)
                return 1;
            if (Math.Abs(scanResolutionAtTenMeterInMillimeter - 25.0) < 0.1)
                return 1;
            if (Math.Abs(scanResolutionAtTenMeterInMillimeter - 12.5) < 0.1)
                return 1;
            if (Math.Abs(scanResolutionAtTenMeterInMillimeter - 6.25) < 0.1)
                return 1;
            if (Math.Abs(scanResolutionAtTenMeterInMillimeter - 3.125) < 0.1)
                return 2;
            if (Math.Abs(scanResolutionAtTenMeterInMillimeter - 1.56) < 0.1)
                return 4;
            if (Math.Abs(scanResolutionAtTenMeterInMillimeter - 0.78) < 0.1)
                return 4;
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetNumberOfAngularPositions(double scanResolutionAtTenMeterInMillimeter,
            double angleInRadian)
        {
            double tenMeterInMillimeter = 10000;
            // One sample spans the angle whose tangent is the resolution over 10 m. For example,
            // 50 mm gives atan(0.005) ≈ 0.005 rad, so a full 2π turn needs about 1257 positions;
            // the result isn't rounded.
            double sampleSize = Math.Atan(scanResolutionAtTenMeterInMillimeter / tenMeterInMillimeter);
            return angleInRadian / sampleSize;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InitLookupTables(this PiCiLookupTableDecoder decoder, out PiCiLookupTableHeader header,
            out long[] timeIndexToOffsetLut, out ushort[] timeIndexToNumOfPointsLut)
        {
            // The header is decoded first. The next decodes read one scan-line entry per time
            // index, in order.
            decoder.Decode(out header);
            uint numberOfScanLines = header.NumberOfScanLines;
            timeIndexToOffsetLut = new long[numberOfScanLines];
            timeIndexToNumOfPointsLut = new ushort[numberOfScanLines];

            for (var i = 0; i < header.NumberOfScanLines; i++)
            {
                PiCiLookupScanLine lwScanLine;
                decoder.Decode(out lwScanLine);

                timeIndexToNumOfPointsLut[i] = (ushort) lwScanLine.NumberOfPoints;
                // An offset of 0 marks a time index with no stored line, and both
                // InitDecodingPoints and DecodePoints treat it that way.
                timeIndexToOffsetLut[i] = lwScanLine.FileOffset;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        //just set the decoder at the beginning of VssLwScanLine that is going to be decoded at decoder.Decode(out line.Header)
        public static void InitDecodingPoints(this PiCiLookupTableDecoder decoder,
            long[] timeIndexToOffsetLut,
            int timeIndexStart)
        {
            // Starts at timeIndexStart and moves to the first nonzero offset. If none remains, the
            // stream position is left as it was. The parameter is a copy, so the caller's index is
            // unchanged.
            for (; timeIndexStart < timeIndexToOffsetLut.Length; ++timeIndexStart)
            {
                //find valid start offset (not 0)
                long offsetStart = timeIndexToOffsetLut[timeIndexStart];
                if (offsetStart > 0)
                {
                    //writer is already in the desired place
                    if (decoder.BaseStream.Position == offsetStart)
                    {
                        break;
                    }

                    decoder.BaseStream.Seek(offsetStart, SeekOrigin.Begin);
                    break;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DecodePoints(this PiCiLookupTableDecoder decoder,
            long offset,
            short numOfPoints,
            out PiCiLookupPoint[] points)
        {
            // A zero offset or a count below one returns null rather than an empty array.
            if (offset == 0 || numOfPoints < 1)
            {
                points = null;
                return;
            }

            // The array is sized by the caller's count while the loop runs to the header's count,
            // so the two must agree.
            points = new PiCiLookupPoint[numOfPoints];
            decoder.BaseStream.Seek(offset, SeekOrigin.Begin);
            PiCiLookupScanLineHeader scanLineHeader;
            decoder.Decode(out scanLineHeader);
            for (int i = 0; i < scanLineHeader.NumberOfPoints; i++)
            {
                decoder.Decode(out points[i]);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        //decodes with wrapping points (must not cause infinite loop) 
        //From desired point offset up to the end of point cache
        public static void DecodePoints(this PiCiLookupTableDecoder decoder,
            int numberOfLines,
            Dictionary<uint, PiCiLookupPoint[]> dictionary,
            bool wrapAround,
            long[] timeIndexToOffsetLut)
        {
            // Reads numberOfLines consecutive scan lines from the current stream position, which
            // InitDecodingPoints sets.
            for (int i = 0; i < numberOfLines; ++i)
            {
                //wraps around to the start if necessary
                if (wrapAround && decoder.EndOfStream())
                {
                    // When wrapAround is set, reaching the end reseeks to the first line with a
                    // nonzero offset, so reading continues from the start of the table.
                    decoder.InitDecodingPoints(timeIndexToOffsetLut, 0);
                }

                PiCiLookupScanLineHeader scanLineHeader;
                decoder.Decode(out scanLineHeader);
                // Every line is fully decoded so the stream advances, even when its LineIndex is
                // already a key; for such a duplicate the earlier points are kept.
                PiCiLookupPoint[] points = new PiCiLookupPoint[scanLineHeader.NumberOfPoints];
                for (var j = 0; j < scanLineHeader.NumberOfPoints; ++j)
                {
                    decoder.Decode(out points[j]);
                }
                //Add to the desired point offset up to the end of point cache
                if (!dictionary.ContainsKey(scanLineHeader.LineIndex))
                    dictionary.Add(scanLineHeader.LineIndex, points);
            }
        }
    }

}
