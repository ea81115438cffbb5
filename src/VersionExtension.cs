/*
 * Formats a Version as a firmware number, padding the minor part to two digits.
 */
using System;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning
{
    public static class VersionExtension
    {
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static string ToFirmwareNrString(this Version version)
        {
            // For example, 2.3.41 becomes "2.03.41"; Revision is left out.
            return string.Format("{0}.{1:00}.{2}", version.Major, version.Minor, version.Build);
        }
    }
}
