/*
 * Detects from the machine name whether the code runs on a scanner, and holds a root folder path
 * shared by the whole process.
 */
using System;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning
{
    public static class EnvironmentHelper
    {
        public static bool RunsOnScanner
        {
            // True when either of the two name-prefix checks below matches.
            get { return RunsOnRoadrunnerScanner || RunsOnMarvinScanner; }
        }

        public static bool RunsOnRoadrunnerScanner
        {
            get {
                // Matches by case-insensitive prefix: a machine named "p20-0042" counts, while
                // "XP20" does not, because only the start of the name is compared.
                return Environment.MachineName.StartsWith("P20", StringComparison.InvariantCultureIgnoreCase)
                    || Environment.MachineName.StartsWith("RR-Proto", StringComparison.InvariantCultureIgnoreCase);
            }
        }
        
        public static bool RunsOnMarvinScanner
        {
            get
            {
                // Each property reads Environment.MachineName on every call instead of caching it.
                return Environment.MachineName.StartsWith("P40", StringComparison.InvariantCultureIgnoreCase)
                    || Environment.MachineName.StartsWith("P30", StringComparison.InvariantCultureIgnoreCase)
                    || Environment.MachineName.StartsWith("P16", StringComparison.InvariantCultureIgnoreCase)
                    || Environment.MachineName.StartsWith("Pxx", StringComparison.InvariantCultureIgnoreCase)
                    || Environment.MachineName.StartsWith("P25", StringComparison.InvariantCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Static, so every caller in the process shares one value; it stays null until something
        /// sets RootFolder.
        /// </summary>
        static string rootFolder;

        public static string RootFolder
        {
            get { return rootFolder; }
            set { rootFolder = value; }
        }
    }
}
