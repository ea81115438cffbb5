/*
 * Maps an instrument name to a ScannerType, groups scanner types into two settings families, and
 * builds the quality-calculation object for a type's family. Create depends on
 * GetScanSettingsFamily, so a type outside both lists fails with ArgumentException before anything
 * is built.
 */
using System;
using System.Runtime.CompilerServices;

namespace Alrinor.Scanning.Measurement
{
    public static class QualityCalulationsFactory
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ScannerType GetScannerType(string instrumentName)
        {
            ScannerType scannerType;
            // This is a case-sensitive match on enum member names. Enum.TryParse also accepts
            // numeric strings, so a number matching none of the listed types passes here and fails
            // later in GetScanSettingsFamily.
            if (Enum.TryParse(instrumentName, false, out scannerType))
            {
                return scannerType;
            }

            throw new ArgumentException();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ScanSettingsFamily GetScanSettingsFamily(ScannerType scannerType)
        {
            switch (scannerType)
            {
                case ScannerType.ScanStationPx0:
                case ScannerType.ScanStationP30:
                case ScannerType.ScanStationP40:
                case ScannerType.ScanStationP1x:
                case ScannerType.ScanStationP16:
                case ScannerType.ProfilerP02:
                case ScannerType.ScanStationP50:
                    // Seven types share the P40 family, and the four below share P20.
                    return ScanSettingsFamily.ScanSettingsFamilyP40;

                case ScannerType.ScanStationPxx:
                case ScannerType.ScanStationP20:
                case ScannerType.ScanStationP15:
                case ScannerType.ProfilerP01:
                    return ScanSettingsFamily.ScanSettingsFamilyP20;

                default:
                    throw new ArgumentException();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IQualityCalulations Create(ScannerType scannerType)
        {
            switch (GetScanSettingsFamily(scannerType))
            {
                    case ScanSettingsFamily.ScanSettingsFamilyP20 :
                    // The validator is built from the exact scanner type, while the calculation
                    // class is chosen only by family.
                    return new P20QualityCalculationsV2 ( new ScanParameterValidator ( scannerType ));

                    case ScanSettingsFamily.ScanSettingsFamilyP40 :
                    return new P40QualityCalculations ( new ScanParameterValidator ( scannerType ));
                default:
                    throw new ArgumentException( "Unknown scanner type" );
            }

        }
   
    }
}
