/*
 * Builds decompressed-line objects for measurement data, and for P20 binary types it first checks
 * a licence key. The public Create passes the key to IsLicensedUser, which reuses a cached success
 * or calls StepWithTheseTroublesomHashJustInCase. That method compares the key with SHA-1 hex
 * digests of each built-in edition string joined to a machine challenge. GetChallenge makes this
 * challenge once from the first qualifying network adapter's physical address and the current
 * date, then caches it. The static fields hold the challenge and the last key that passed, shared
 * by every caller in the process.
 */
using System;
using System.IO;
using Alrinor.Scanning.Measurement.C10Format;
using System.Security.Cryptography;

namespace Alrinor.Scanning.Measurement
{
    internal class DecompressedLineFactory
    {
        #region Authentication related methos and members

        /// <summary>
        /// Keeps the string_hash_code of last response string of InstrumentInformationQuery command used for authentication.
        /// </summary>
        private static int? keyHashUsedLastTime;

        /// <summary>
        /// Keeps the last response string of InstrumentInformationQuery command that passed authentication.
        /// </summary>
        private static string keyUsedLastTime;

        /// <summary>
        /// Keeps the boolean value that indicates whether or not API Measurement layer should check the null-number error constraint or not.
        /// </summary>
        private static bool keyCheckApiBitUsedLastTime;

        /// <summary>
        /// Keeps the challenge string computed the first time it was requested.
        /// </summary>
        private static string challengeUsedLastTime = null;

        /// <summary>
        /// Do SHA1 hashing for hash key against given challenge string.
        /// </summary>
        /// <param name="challenge"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string StringToMd5Hash(string challenge, string key)
        {
            // Despite the method name, the digest is SHA-1, giving 20 bytes and so always a
            // 40-character result.
            var codeProvider = new SHA1CryptoServiceProvider();
            // The two inputs are joined before hashing, so ("ab","c") and ("a","bc") give the same
            // digest.
            byte[] data = System.Text.Encoding.ASCII.GetBytes(challenge + key);
            string m_hashedDataAsHex = null;
            string tmpstr = null;

            foreach (byte b in codeProvider.ComputeHash(data))
            {
                // Convert.ToString with base 16 gives lowercase hex without padding: 0x0A becomes
                // "a" and is padded below to "0a", while 0xFF stays "ff".
                tmpstr = Convert.ToString(b, 16);

                if (tmpstr.Length == 1)
                    tmpstr = "0" + tmpstr;

                m_hashedDataAsHex += tmpstr;
            }

            return m_hashedDataAsHex;
        }

        /// <summary>
        /// Get unique ID string, MAC address.
        /// </summary>
        /// <returns></returns>
        private static string GetMacAddress()
        {
            string m_address;
            // Adapters are scanned in the order the system reports them, and the first usable one
            // wins.
            System.Net.NetworkInformation.NetworkInterface[] adapters = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            byte[] LPhysicalAddress;

            foreach (System.Net.NetworkInformation.NetworkInterface adapter in adapters)
            {
                // An adapter qualifies if it has this name or is currently up; either condition
                // alone is enough.
                if (adapter.Name == "Local Area Connection" ||
                    adapter.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    try
                    {
                        LPhysicalAddress = (adapter.GetPhysicalAddress().GetAddressBytes());
                        // Only the first six address bytes are formatted as upper-case hex pairs
                        // joined by dashes; extra bytes are ignored.
                        m_address = String.Format("{0:X02}-{1:X02}-{2:X02}-{3:X02}-{4:X02}-{5:X02}",
                            LPhysicalAddress[0], LPhysicalAddress[1], LPhysicalAddress[2],
                            LPhysicalAddress[3], LPhysicalAddress[4], LPhysicalAddress[5]);
                    }
                    catch (Exception)
                    {
                        // An address shorter than six bytes throws when indexed, so that adapter
                        // is skipped and the scan moves on.
                        continue;
                    }
                    return m_address;
                }
            }

            // If no adapter qualifies, the result is six zero bytes in the same dashed layout, so
            // the challenge can still be computed.
            return String.Format("{0:X02}-{1:X02}-{2:X02}-{3:X02}-{4:X02}-{5:X02}",
                0, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// Get date string which is formatted to have a yearmon_day sequence without white spaces. 
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private static string MakeDateString(DateTime date)
        {
            // Yields eight digits with no separators, year then month then day.
            return String.Format("{0:yyyyMMdd}", date);
        }

        /// <summary>
        /// Get challenge that is the hashed concatenation of MAC address of local network environment and date string.
        /// </summary>
        /// <returns></returns>
        internal static string GetChallenge()
        {
            // Later calls reuse the first result even if the adapters or the date have changed
            // since.
            if (challengeUsedLastTime != null)
            {
                return challengeUsedLastTime;
            }

            // An empty first argument means the digest covers only the address text followed by
            // the date text.
            challengeUsedLastTime = StringToMd5Hash("", GetMacAddress() + MakeDateString(DateTime.Now));

            return challengeUsedLastTime;
        }

        /// <summary>
        /// Do authentication by comparing hashed result and return checkApiBit.
        /// </summary>
        /// <param name="keyToCheck">response string of InstrumentInformationQuery command</param>
        /// <param name="checkApiBit">output of checkApiBit</param>
        /// <returns>the returned checkApiBit will be updated by pre-defined values by comparing with hash keys</returns>
        private static bool IsLicensedUser(string keyToCheck, ref bool checkApiBit)
        {
            // The stored hash code is a cheap pre-check; the ordinal comparison decides the match,
            // and both stored values must be present.
            if (keyHashUsedLastTime != null && keyHashUsedLastTime == keyToCheck.GetHashCode() &&
                keyUsedLastTime != null && String.Equals(keyUsedLastTime, keyToCheck, StringComparison.Ordinal))
            {
                checkApiBit = keyCheckApiBitUsedLastTime;
                return true;
            }

            // Runs only on a cache miss; the full check hashes every edition string again.
            if (StepWithTheseTroublesomHashJustInCase(keyToCheck, ref checkApiBit))
            {
                // A passing key replaces any earlier cached key, so only one key is remembered at
                // a time.
                keyHashUsedLastTime = keyToCheck.GetHashCode();
                keyUsedLastTime = keyToCheck;
                keyCheckApiBitUsedLastTime = checkApiBit;
                return true;
            }
            else
            {
                // A failure drops the cache, so the next call must do the full check even for a
                // key that passed before.
                keyHashUsedLastTime = null;
                keyUsedLastTime = null;
                return false;
            }
        }

        /// <summary>
        /// Do authentication process.
        /// </summary>
        /// <param name="keyToCheck"></param>
        /// <param name="checkApiBit"></param>
        /// <returns></returns>
        private static bool StepWithTheseTroublesomHashJustInCase(String keyToCheck, ref bool checkApiBit)
        {
            // Matching any of these entries sets checkApiBit to false.
            string[] hashEditions = new string[]
            {
                // for internal use
                "<EDITION_KEY_01>",
                "<EDITION_KEY_02>",
                "<EDITION_KEY_03>",
                "<EDITION_KEY_04>",
                "<EDITION_KEY_05>",
                "<EDITION_KEY_06>",
            };

            // Matching any of these entries sets checkApiBit to true.
            string[] hashFullEditions = new string[]
            {
                // for internal use
                "<FULL_EDITION_KEY_01>",
                "<FULL_EDITION_KEY_02>",
                "<FULL_EDITION_KEY_03>",
                "<FULL_EDITION_KEY_04>",
                
                // for Side-Dealer
                "<FULL_EDITION_KEY_05>",
                "<FULL_EDITION_KEY_05>",
                "<FULL_EDITION_KEY_07>",
                "<FULL_EDITION_KEY_08>",
                "<FULL_EDITION_KEY_09>",
                "<FULL_EDITION_KEY_10>",
                "<FULL_EDITION_KEY_11>",
                "<FULL_EDITION_KEY_12>",
                "<FULL_EDITION_KEY_13>",
                "<FULL_EDITION_KEY_14>",
                "<FULL_EDITION_KEY_15>",
                "<FULL_EDITION_KEY_16>",
                "<FULL_EDITION_KEY_17>",
                "<FULL_EDITION_KEY_18>",
                "<FULL_EDITION_KEY_19>",
                "<FULL_EDITION_KEY_20>",
                "<FULL_EDITION_KEY_21>",
                "<FULL_EDITION_KEY_22>",
                "<FULL_EDITION_KEY_23>",
                "<FULL_EDITION_KEY_24>",
                "<FULL_EDITION_KEY_25>",
                "<FULL_EDITION_KEY_26>",
                "<FULL_EDITION_KEY_27>",
                "<FULL_EDITION_KEY_28>",
                "<FULL_EDITION_KEY_29>",
                "<FULL_EDITION_KEY_30>",
                "<FULL_EDITION_KEY_31>",
                "<FULL_EDITION_KEY_32>",
                "<FULL_EDITION_KEY_33>",
                "<FULL_EDITION_KEY_34>",
                "<FULL_EDITION_KEY_35>",
                "<FULL_EDITION_KEY_36>",
                "<FULL_EDITION_KEY_37>",
                "<FULL_EDITION_KEY_38>",
                "<FULL_EDITION_KEY_39>",
                "<FULL_EDITION_KEY_40>",
                "<FULL_EDITION_KEY_41>",
                "<FULL_EDITION_KEY_42>",
                "<FULL_EDITION_KEY_43>",
                "<FULL_EDITION_KEY_44>",
                "<FULL_EDITION_KEY_45>",
                "<FULL_EDITION_KEY_46>",
                "<FULL_EDITION_KEY_47>",
                "<FULL_EDITION_KEY_48>",
                "<FULL_EDITION_KEY_49>",
                "<FULL_EDITION_KEY_50>",
                "<FULL_EDITION_KEY_51>",
                "<FULL_EDITION_KEY_52>",
                "<FULL_EDITION_KEY_53>",
                "<FULL_EDITION_KEY_54>",
                "<FULL_EDITION_KEY_55>",
                "<FULL_EDITION_KEY_56>",
                "<FULL_EDITION_KEY_57>",
                "<FULL_EDITION_KEY_58>",
                "<FULL_EDITION_KEY_59>",
                "<FULL_EDITION_KEY_60>",
                "<FULL_EDITION_KEY_61>",
                "<FULL_EDITION_KEY_62>",
                "<FULL_EDITION_KEY_63>",
                "<FULL_EDITION_KEY_64>",
                "<FULL_EDITION_KEY_65>",
                "<FULL_EDITION_KEY_66>",
                "<FULL_EDITION_KEY_67>",
                "<FULL_EDITION_KEY_68>",
                "<FULL_EDITION_KEY_69>",
                "<FULL_EDITION_KEY_70>",
                "<FULL_EDITION_KEY_71>",
                "<FULL_EDITION_KEY_51>",
                "<FULL_EDITION_KEY_73>",
                "<FULL_EDITION_KEY_74>",
                "<FULL_EDITION_KEY_75>",
                "<FULL_EDITION_KEY_76>",
                "<FULL_EDITION_KEY_77>",
                "<FULL_EDITION_KEY_78>",
                "<FULL_EDITION_KEY_79>",
                "<FULL_EDITION_KEY_80>",
                "<FULL_EDITION_KEY_81>",
                "<FULL_EDITION_KEY_82>",
                "<FULL_EDITION_KEY_83>",
                "<FULL_EDITION_KEY_84>",
                "<FULL_EDITION_KEY_85>",
                "<FULL_EDITION_KEY_86>",
                "<FULL_EDITION_KEY_87>",
                "<FULL_EDITION_KEY_88>",
                "<FULL_EDITION_KEY_89>",
                "<FULL_EDITION_KEY_90>",
                "<FULL_EDITION_KEY_91>",
                "<FULL_EDITION_KEY_92>",
                "<FULL_EDITION_KEY_93>"
            };

            // Each candidate digest depends on this machine- and date-based challenge, so a key
            // matches only for the challenge it was made from.
            string challenge = GetChallenge();

            foreach (string s in hashEditions)
            {
                // The edition string goes first and the challenge second, and the comparison is
                // case-sensitive, so the key must be the lowercase hex form.
                if (StringToMd5Hash(s, challenge) == keyToCheck)
                {
                    checkApiBit = false;
                    return true;
                }
            }
            // Runs only when no entry in the first list matched, so a key that matched both lists
            // would return false for checkApiBit.
            foreach (string s in hashFullEditions)
            {
                if (StringToMd5Hash(s, challenge) == keyToCheck)
                {
                    checkApiBit = true;
                    return true;
                }
            }
            // checkApiBit is left as the caller passed it when nothing matches.
            return false;
        }
        #endregion
        /// <summary>
        /// Makes a line without any licence check; numRet is used only for the P20 types and
        /// ignored for C10Range.
        /// </summary>
        internal static IDecompressedLine Create(BinaryType binType, int numberEl, int numRet)
        {
            switch (binType)
            {
                case BinaryType.C10Range:
                    {
                        return new C10DecompressedLine(numberEl);
                    }
                case BinaryType.P20RangeRaw:
                case BinaryType.P20Range:
                case BinaryType.P20RangeOri:
                case BinaryType.P20Profiler:
                    {
                        return new P20DecompressedLine(numberEl, numRet);
                    }
                default:
                    {
                        // Any binary type not listed is rejected with an exception whose message
                        // is the parameter name.
                        throw new InvalidDataException("binType");
                    }
            }
        }
        /// <summary>
        /// Behaves like the internal overload for C10Range, but P20 types need
        /// responseKeyForAuthentication to pass the licence check.
        /// </summary>
        public static IDecompressedLine Create(BinaryType binType, int numberEl, int numRet, string responseKeyForAuthentication)
        {
            switch (binType)
            {
                case BinaryType.C10Range:
                    {
                        // C10Range needs no key, so the key argument is not read on this path.
                        return new C10DecompressedLine(numberEl);
                    }
                case BinaryType.P20RangeRaw:
                case BinaryType.P20Range:
                case BinaryType.P20RangeOri:
                case BinaryType.P20Profiler:
                    {
                        // Starts false but is always overwritten by IsLicensedUser before use on
                        // the success path.
                        bool checkApiBit = false;
                        if (IsLicensedUser(responseKeyForAuthentication, ref checkApiBit))
                        {
                            // The CheckApiBit result of the licence check is copied onto the new
                            // line through an object initializer.
                            return new P20DecompressedLine(numberEl, numRet)
                            {
                                CheckApiBit = checkApiBit
                            };
                        }
                        else
                        {
                            // Failure raises a plain Exception with no specific type, so callers
                            // can only tell it apart by its message.
                            throw new Exception("Authentication Failed");
                        }
                    }
                default:
                    {
                        throw new InvalidDataException("binType");
                    }
            }
        }
    }
}
