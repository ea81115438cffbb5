/*
 * Parses sentences beginning with "$GP" into a sentence type, a signed latitude and longitude, and
 * a checksum flag. Decode splits the part before '*' on commas and picks field positions by
 * sentence type. It turns each value and hemisphere pair into an angle through ConvertToAngle,
 * then checks the checksum with IsNmeaChecksumValid. Index and format errors are caught, so the
 * result keeps whatever was set before the failure.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Control
{
    /// <summary>
    /// Filled by Decode. A sentence that parses nothing yields Unknown, zero angles and false.
    /// </summary>
    public struct NmeaResult
    {
        public NmeaType NmeaType;
        public Angle Northing;
        public Angle Easting;
        public bool ValidChecksum;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NmeaResult(NmeaType type, Angle northing, Angle easting, bool validChecksum)
        {
            NmeaType = type;
            Northing = northing;
            Easting = easting;
            ValidChecksum = validChecksum;
        }
    }


    public static class NmeaDecoder
    {
        public const string NmeaMessagePrefix = "$GP";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNmeaChecksumValid(string sentence)
        {
            // XORs every character after '$' up to, but not including, '*' and compares the result
            // with the hex digits after '*'. For "$GP*17", 'G' (0x47) XOR 'P' (0x50) is 0x17, and
            // "17" read as hex is 0x17, so the result is true. Without the prefix or a '*', the
            // result is false.
            if (sentence.StartsWith(NmeaMessagePrefix) && sentence.Contains("*"))
            {
                int checksum = Convert.ToByte(sentence[sentence.IndexOf('$') + 1]);

                for (int i = sentence.IndexOf('$') + 2; i < sentence.IndexOf('*'); i++)
                {
                    checksum = checksum ^ Convert.ToByte(sentence[i]);
                }

                // Convert.ToInt16 throws FormatException if the text after '*' is not pure hex.
                // Decode catches this; direct callers do not.
                int expectedChecksum = Convert.ToInt16(sentence.Split(new char[] { '*' })[1], 16);
                return checksum == expectedChecksum;
            }
            else
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NmeaResult Decode(string sentence)
        {
            // default values
            NmeaType type = NmeaType.Unknown;
            Angle northing = Angle.FromDegree(0.0);
            Angle easting = Angle.FromDegree(0.0);
            bool validChecksum = false;

            // check if sentence type supported
            if (sentence.StartsWith(NmeaMessagePrefix))
            {
                try
                {
                    // cut out tokens and check message type
                    string[] tok = sentence.Split(new char[] { '*' })[0].Split(new char[] { ',' });
                    // For example, "$GPRMC,..." gives tok[0] "$GPRMC" and message type "RMC". Any
                    // other type stays Unknown but is still checksummed.
                    string messageType = tok[0].Replace(NmeaMessagePrefix, string.Empty).ToUpper();

                    switch (messageType)
                    {
                        // Each case reads a value field and the hemisphere field after it for
                        // latitude, then the next such pair for longitude, at positions that
                        // differ per sentence type.
                        case "GGA":
                            type = NmeaType.GGA;
                            // The type is set before the angles parse. A GGA sentence with too few
                            // fields therefore throws here yet still returns GGA, zero angles and
                            // a false checksum flag.
                            northing = ConvertToAngle(tok[2], tok[3]);
                            easting = ConvertToAngle(tok[4], tok[5]);
                            break;

                        case "GLL":
                            type = NmeaType.GLL;
                            northing = ConvertToAngle(tok[1], tok[2]);
                            easting = ConvertToAngle(tok[3], tok[4]);
                            break;
                        case "RMB":
                            type = NmeaType.RMB;
                            northing = ConvertToAngle(tok[6], tok[7]);
                            easting = ConvertToAngle(tok[8], tok[9]);
                            break;
                        case "RMC":
                            type = NmeaType.RMC;
                            northing = ConvertToAngle(tok[3], tok[4]);
                            easting = ConvertToAngle(tok[5], tok[6]);
                            break;
                        case "ZDA":
                            // ZDA carries no position, so its angles stay at zero.
                            type = NmeaType.ZDA;
                            break;
                    }

                    // Reached only when every field above parsed. Any caught exception skips it,
                    // leaving validChecksum false.
                    validChecksum = IsNmeaChecksumValid(sentence);
                }
                catch (System.IndexOutOfRangeException)
                {
                    // if a sentence does not confrom to a 'good' message
                    // it may throw, but this is not an issue since if it cannot
                    // be parsed well, it will simply not be used.
                }
                catch (System.ArgumentOutOfRangeException)
                {
                }
                catch (System.FormatException)
                {
                }
            }

            return new NmeaResult(type, northing, easting, validChecksum);
        }


        #region [ helper ]

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Angle ConvertToAngle(string angleInput, string positionIndicator)
        {
            // get positions of the decimal point $ minutes
            int posDecimal = angleInput.IndexOf('.');
            // The field holds degrees followed by two-digit minutes with decimals. In "4807.038"
            // the point is at index 4, so degrees are "48" and the minutes part is "07.038". An
            // empty or point-less field gives IndexOf -1, and Substring then throws
            // ArgumentOutOfRangeException, which Decode catches.
            double degree = Convert.ToDouble(angleInput.Substring(0, posDecimal - 2), CultureInfo.InvariantCulture);
            // Any indicator other than "N" or "E", including an empty field, makes the angle
            // negative.
            double minutesSec = Convert.ToDouble(angleInput.Substring(posDecimal - 2), CultureInfo.InvariantCulture);

            // south and west are negative
            int sign = (positionIndicator == "N" || positionIndicator == "E") ? 1 : -1;

            // convert
            return sign * Angle.FromDegreeMinSec(degree, minutesSec, 0.0);
        }

        #endregion
    }
}
