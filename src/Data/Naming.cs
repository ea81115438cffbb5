using System;
using System.Linq;

namespace Alrinor.Scanning.Data
{
    public static class Naming
    {
        /// <summary>
        /// Returns the prefix followed by the lowest number from 1 upward that gives a name not in
        /// existingNames, e.g. "Station-1", then "Station-2".
        /// </summary>
        public static string GenerateUniqueName(string prefix, string[] existingNames)
        {
            int counter = 1;
            string name;
            do
            {
                name = String.Format("{0}{1}", prefix, counter);
                counter++;
            } while (existingNames.Contains(name));
            return name;
        }
    }
}
